/*
 * Supplies frame timing based on Time.realtimeSinceStartup, which Time.timeScale does not affect.
 * The static getters call Validate, which creates a persistent GameObject carrying this component
 * if none is registered yet. OnEnable registers the new component as the shared instance and
 * records a starting frame and time. Update then refreshes the values the getters return.
 */
using UnityEngine;

namespace ZalmeLio
{
    public class RealTime : MonoBehaviour
    {
        static RealTime instance;

        int lastFrame;
        float lastTime;
        float _deltaTime;
        float _smoothDeltaTime;

        public static float time
        {
            get
            {
                return Time.realtimeSinceStartup;
            }
        }

        public static float deltaTime
        {
            get
            {
                Validate();
                return instance._deltaTime;
            }
        }

        public static float smoothDeltaTime
        {
            get
            {
                Validate();
                return instance._smoothDeltaTime;
            }
        }

        public static void Validate()
        {
            if (instance == null)
            {
                // Adding the component to an active GameObject runs OnEnable at once, so instance
                // is set before the getter reads it. Its deltas stay zero until the first Update.
                DontDestroyOnLoad(new GameObject("RealTime", typeof(RealTime)));
            }
        }

        void OnEnable()
        {
            instance = this;
            lastTime = Time.realtimeSinceStartup;
            lastFrame = Time.frameCount;
        }

        void Update()
        {
            if (lastFrame != Time.frameCount)
            {
                // Averages the real time over the frames passed since the last update. For
                // example, 0.05 s over 3 frames gives about 0.0167. The frame-count check above
                // keeps the divisor from being zero.
                _deltaTime = (Time.realtimeSinceStartup - lastTime) / (Time.frameCount - lastFrame);
                lastFrame = Time.frameCount;
                lastTime = Time.realtimeSinceStartup;
            }

            // This is the mean delta per frame since startup: e.g. 10 s over 600 frames gives
            // about 0.0167.
            _smoothDeltaTime = Time.realtimeSinceStartup / Time.frameCount;
        }
    }
}
