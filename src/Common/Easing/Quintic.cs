namespace Common.Easing
{
    public static class Quintic
    {
        public static float EaseIn(float time, float begin, float change, float duration)
        {
            time /= duration;
            return change * time * time * time * time * time + begin;
        }

        public static float EaseOut(float time, float begin, float change, float duration)
        {
            time = time / duration - 1;
            return change * (time * time * time * time * time + 1) + begin;
        }

        /// <summary>
        /// Eases in over the first half and out over the second; half way it is at begin plus
        /// half the change.
        /// </summary>
        public static float EaseInOut(float time, float begin, float change, float duration)
        {
            time /= duration / 2;
            if (time < 1)
            {
                return change / 2 * time * time * time * time * time + begin;
            }
            time -= 2;
            return change / 2 * (time * time * time * time * time + 2) + begin;
        }
    }
}
