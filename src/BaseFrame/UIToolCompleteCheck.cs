namespace BaseFrame
{
    /// <summary>
    /// A tool on the bottom plates that is touchable when its turn comes and complete once its step
    /// is done (the OnComplete message).
    /// </summary>
    public class UIToolCompleteCheck : BaseTool
    {
        public bool touchEnable;

        public bool Complete { get; private set; }

        public void SetTouchEnable(bool enable)
        {
            touchEnable = enable;
        }

        void OnComplete()
        {
            Complete = true;
            touchEnable = false;
        }
    }
}
