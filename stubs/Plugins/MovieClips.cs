// Stand-in for the animation plugin's movie clips: a baked clip is loaded at once and plays for
// its frame count, one frame an engine frame; the other clip only keeps its flags.
using UnityEngine;

namespace GAF.Core
{
    public class GAFMovieClip : MonoBehaviour
    {
        public bool isLoaded;
        public bool playing;
        public bool isPlaying() { return playing; }
    }

    public class GAFBakedMovieClip : MonoBehaviour
    {
        public bool isLoaded = true;
        public int frameCount = 1;
        int frame;
        bool playing;

        public bool isPlaying() { return playing; }
        public void play() { playing = true; EngineLoop.output("clip: " + name + " plays"); }

        void Update()
        {
            if (playing && ++frame >= frameCount) playing = false;
        }
    }
}
