// Stand-in for the animation plugin's movie clips: a baked clip is loaded at once and plays for
// its frame count, one frame an engine frame; the other clip only keeps its flags.
using UnityEngine;

namespace GAF.Core
{
    public class GAFMovieClip : MonoBehaviour
    {
        public bool isLoaded;
        protected bool playing;
        public bool isPlaying() { return playing; }
        public void play() { playing = true; EngineLoop.output("clip: " + name + " plays"); }
    }

    public class GAFBakedMovieClip : GAFMovieClip
    {
        public int frameCount = 1;
        int frame;

        void Awake() { isLoaded = true; }

        void Update()
        {
            if (playing && ++frame >= frameCount) playing = false;
        }
    }
}
