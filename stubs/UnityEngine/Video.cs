// Stand-in for UnityEngine.Video.VideoPlayer: nothing is decoded. With a clip length set by the host,
// a player on an active object is prepared at once and plays for that long in game time; with none
// it never prepares.
namespace UnityEngine.Video
{
    public class VideoPlayer : MonoBehaviour
    {
        /// <summary>Not Unity's: the clip's length in seconds, 0 for no clip.</summary>
        public float clipLength;

        private float _startTime;

        public bool isPrepared => clipLength > 0f && isActiveAndEnabled;

        public bool isPlaying => isPrepared && Time.time - _startTime < clipLength;

        private void OnEnable()
        {
            _startTime = Time.time;
        }
    }
}
