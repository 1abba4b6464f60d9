namespace Common.Easing
{
    public static class Quartic
    {
        /// <summary>
        /// Starts slowly and speeds up: a quarter of the way it has covered 1/256 of the change.
        /// </summary>
        public static float EaseIn(float time, float begin, float change, float duration)
        {
            time /= duration;
            return change * time * time * time * time + begin;
        }

        /// <summary>
        /// Starts fast and slows down into the end value.
        /// </summary>
        public static float EaseOut(float time, float begin, float change, float duration)
        {
            time = time / duration - 1;
            return -change * (time * time * time * time - 1) + begin;
        }
    }
}
