/*
 * Keeps the largest fraction of time over length seen so far, so progress never moves backwards;
 * subclasses override Update or Finished to react.
 */
using UnityEngine;

namespace jalmebex.earth
{
    //Tracks the playback progress (0 - 1) of an audio clip and calls Finished when it completes
    public class AudioProgress : MonoBehaviour
    {
        public AudioLinker clipToTrack;
        protected float progress;
        
        protected virtual void Update()
        {
            if (clipToTrack != null)
            {
                float p = (1f / clipToTrack.length * clipToTrack.time);
                
       
                if (p > progress)
                {
                    progress = p;
                }
                
                // Completion is either reaching 1 or time returning to 0 after passing 10%, for
                // example a 20 s clip that loops or stops after more than 2 s of play.
                if ((progress >= 1f) || ((progress > 0.1f) && (clipToTrack.time == 0)))
                {
                    Finished();
                }
            }
        }

        protected virtual void Finished()
        {
            clipToTrack = null;
        }

    }

}
