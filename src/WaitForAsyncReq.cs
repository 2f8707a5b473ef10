/*
 * Wraps a ResourceRequest in a YieldInstruction object that keeps the request.
 */
using UnityEngine;
public class WaitForAsyncReq : YieldInstruction
{
    public ResourceRequest req;
    public WaitForAsyncReq(ResourceRequest req)
    {
        this.req = req;
    }
}
