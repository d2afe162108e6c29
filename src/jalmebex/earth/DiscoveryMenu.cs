/*
 * Lists discovery icons. Awake numbers each child DiscoveryIcon by its order in the hierarchy.
 * Open updates a total-discoveries label and has every icon recheck its lock state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace jalmebex.earth
{
    public class DiscoveryMenu : MonoBehaviour {

        DiscoveryIcon[] icons;
        LanguageSelector totalDiscoveries;

        void Awake()
        {
            icons = transform.GetComponentsInChildren<DiscoveryIcon>();
#pragma warning disable CS0618 // Type or member is obsolete
            // Ids follow GetComponentsInChildren order, so reordering the children changes which
            // saved discovery each icon reflects.
            for (int i = 0; i < icons.Length; i++)
                icons[i].id = i ;
#pragma warning restore CS0618 // Type or member is obsolete
            totalDiscoveries = transform.Find("TitleBlock/text-TotalDiscoveries").gameObject.GetComponent<LanguageSelector>();
        }
        public void Open()
        {
            // Hidden while nothing is found, and shown again once something is.
            if (GameSave.Instance.TotalDiscoveriesFound() == 0)
                totalDiscoveries.text.enabled = false;
            else
                totalDiscoveries.text.enabled = true;

            // The string id rises by one for each discovery found, so the count selects the label
            // text.
            totalDiscoveries.stringId = GameSave.Instance.TotalDiscoveriesFound() + 45;

            totalDiscoveries.SetText();
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i].CheckUnlock();
            }

        }
    } 
}
