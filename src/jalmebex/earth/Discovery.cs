/*
 * Marks a placed discovery as found and keeps its labels turned toward the camera. Start caches
 * child text components by path, and the title text doubles as the tracking label. Discovered runs
 * once per instance: it reports tracking, records the id in GameSave, and sets the counter text's
 * string id from the running total of discoveries found.
 */
using TMPro;
using UnityEngine;

namespace jalmebex.earth
{
    public class Discovery : MonoBehaviour
    {
        public int id;

        LanguageSelector text;
        TextMeshPro title;
        bool found;

        private string trackingLabel;

        private void Start()
        {
            // These child paths must exist under this object, or Start fails at the GetComponent
            // call.
            this.text = this.transform.Find("Discovery Title/txt - counter").GetComponent<LanguageSelector>();
            this.title = this.transform.Find("Discovery Title/txt - discovery Found").GetComponent<TextMeshPro>();

            trackingLabel = this.transform.Find("Discovery Title/txt - title of discovery").GetComponent<TextMeshPro>().text;
        }

        public void FaceCamera()
        {
            Transform Icon = this.transform.Find("Collect Indicator");
            Transform Panel = this.transform.Find("Discovery Title");

            // The old angles are kept so that only yaw is taken from LookAt, and pitch and roll
            // are restored after.
            Vector3 v = Icon.eulerAngles;
            Icon.LookAt(Camera.main.transform);
            Vector3 angles = Icon.eulerAngles;
            // LookAt points the object's forward at the camera. The extra 180 degrees turns its
            // front side toward the viewer.
            angles.y = angles.y + 180; // Y axis must be changed
            angles.x = v.x;
            angles.z = v.z;
            Icon.eulerAngles = angles;

            v = Panel.eulerAngles;
            Panel.LookAt(Camera.main.transform);
            angles = Panel.eulerAngles;
            angles.y = angles.y + 180; // Y axis must be changed
            angles.x = v.x;
            angles.z = v.z;
            Panel.eulerAngles = angles;
        }

        public void Discovered()
        {
            // The local flag makes later calls do nothing, even when GameSave has already recorded
            // this id from an earlier session.
            if (!found)
            {
                Tracking.TrackAccessDiscovery(trackingLabel);

                if (GameSave.Instance.FoundDiscovery(id))
                {
                    // The string id is an offset plus the total found, so each count picks its own
                    // localized line. Example: after the third discovery the id is 70.
                    text.stringId = GameSave.Instance.TotalDiscoveriesFound() + 67;
                    text.SetText();
                }
                else
                {
                    text.stringId = GameSave.Instance.TotalDiscoveriesFound() + 67;
                    text.SetText();
                }
                found = true;
            }
        }
    }
}
