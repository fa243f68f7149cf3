namespace BaseFrame
{
    /// <summary>
    /// The present popup shown after a level. Its presents are given out on the map, which is no
    /// part of these scripts.
    /// </summary>
    public class PresentPopupController : BasePopUp
    {
        public static bool AllPresentGot;
    }
}
