/*
 * Shows a badge with the number of beasts whose saved state is NewlyFound, recounting each time
 * the object is enabled and again at Start.
 */
using UnityEngine;
using System.Linq;
using System;
using TMPro;

public class UIBestiaryButtonWithBadge : MonoBehaviour
{
    public GameObject badge;
    public TextMeshProUGUI badgeNumber;

    private void OnEnable()
    {
        RefreshBadge();
    }

    private void Start()
    {
        RefreshBadge();
    }

    void RefreshBadge()
    {
        // Without a GameManager instance the badge is left as it was.
        if (GameManager.instance != null)
        {
            // Null entries in allBeasts are skipped rather than counted.
            int count = GameManager.instance.persistenceManager.allBeasts.Count(bdp => bdp != null && bdp.state == PersistenceManager.BeastState.NewlyFound);

            if (count > 0)
            {
                badge.SetActive(true);
                badgeNumber.text = count.ToString();
            }
            else
            {
                badge.SetActive(false);
            }
        }
    }
}
