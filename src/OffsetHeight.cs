/*
 * An empty component marked to run in edit mode; it adds no behaviour of its own.
 */
using UnityEngine;

[ExecuteInEditMode]
public class OffsetHeight : MonoBehaviour {
}
