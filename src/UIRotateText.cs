/*
 * Scrolls a row of beast name items sideways inside a container and wraps each item that leaves
 * the left edge around to the right end of the row. The leftmost item is highlighted each frame
 * and reported as the current selection. SetPossibilities rebuilds the row and starts movement,
 * while StopRotating and ResumeRotating only toggle the moving flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIRotateText : MonoBehaviour
{
    public Transform itemContainer;
    public Beast[] debugPossibleBeasts;
    /// <summary>
    /// Inspector trigger: setting it true loads debugPossibleBeasts once on the next Update.
    /// </summary>
    public bool bangSetBeasts;
    public float movementSpeed;
    public GameObject itemPrefab;

    public List<UIRotateTextItem> currentItems;
    public bool moving;


    void Update()
    {
        if (bangSetBeasts)
        {
            bangSetBeasts = false;
            SetPossibilities(debugPossibleBeasts);
        }

        if (moving)
        {
            Vector3[] worldCorners = new Vector3[4];
            this.GetRectTransform().GetWorldCorners(worldCorners);
            // This is the container's left edge, the minimum x of its world corners.
            float widestPoint = worldCorners.Min(v2 => v2.x);

            foreach (UIRotateTextItem item in currentItems)
            {
                item.transform.localPosition += new Vector3(movementSpeed * Time.deltaTime, 0, 0);

                RectTransform rect = item.GetRectTransform();
                Vector3[] itemWorldCorners = new Vector3[4];
                rect.GetWorldCorners(itemWorldCorners);
                float itemMostRightPoint = itemWorldCorners.Max(v2 => v2.x);

                if (itemMostRightPoint < widestPoint)
                {
                    // The wrapped item goes one width past the rightmost item: positions 0, 100
                    // and 200 with width 100 put it at 300.
                    float rightMostPoint = currentItems.Max(i => i.GetRectTransform().position.x) + rect.rect.width;
                    rect.position = new Vector3(rightMostPoint, rect.position.y, rect.position.z);
                }
            }

            // The lowest world x wins, so the leftmost item is the selection.
            UIRotateTextItem currentSelection = currentItems.MinBy(i => i.GetRectTransform().position.x);
            foreach (UIRotateTextItem item in currentItems)
            {
                if (item == currentSelection)
                {
                    item.Highlight();
                }
                else
                {
                    item.Unhighlight();
                }
            }
        }
    }

    public void SetPossibilities(IList<Beast> beasts)
    {
        foreach (UIRotateTextItem item in currentItems)
        {
            // Unity applies Destroy later in the frame, but the list is cleared at once so no old
            // item is moved again.
            Destroy(item.gameObject);
        }

        currentItems.Clear();
        for (int i = 0; i < beasts.Count; i++)
        {
            Beast beast = beasts[i];
            GameObject go = Instantiate(itemPrefab);
            go.transform.SetParent(itemContainer);
            // Items sit side by side from the container origin, lowered by half their height; a
            // width of 120 gives x = 0, 120, 240.
            go.GetRectTransform().localPosition = new Vector3(i * go.GetRectTransform().rect.width,
                -go.GetRectTransform().rect.height / 2, 0);
            UIRotateTextItem item = go.GetComponent<UIRotateTextItem>();
            item.Init(beast);
            currentItems.Add(item);
        }

        moving = true;
    }

    public void StopRotating()
    {
        moving = false;
    }

    public void ResumeRotating()
    {
        moving = true;
    }

    public Beast GetCurrentlySelected()
    {
        if (currentItems.Any())
        {
            return currentItems.MinBy(i => i.transform.position.x).beast;
        }
        else
        {
            return null;
        }
    }
}
