namespace MELTAZA.LANLEBEX.StandardControls.Common
{
    /// <summary>
    /// An element whose touches an <see cref="OBTouchController"/> follows.
    /// </summary>
    public interface IOBTouchElement
    {
        void OnTouchStarted();

        /// <summary>
        /// The touch ended or left the element; <paramref name="clicked"/> when it was released on it.
        /// </summary>
        void OnTouchStopped(bool clicked);
    }

    /// <summary>
    /// Turns the raw touches a renderer sees into started, stopped and clicked for its element.
    /// A touch that moves off the element stops without a click.
    /// </summary>
    public class OBTouchController
    {
        private readonly IOBTouchElement element;
        private bool isTouching;

        public OBTouchController(IOBTouchElement element)
        {
            this.element = element;
        }

        public void TouchesBegan()
        {
            isTouching = true;
            element?.OnTouchStarted();
        }

        public void TouchesMoved(int x, int y, int width, int height)
        {
            if (isTouching && !IsInside(x, y, width, height))
            {
                isTouching = false;
                element?.OnTouchStopped(false);
            }
        }

        public void TouchesEnded(int x, int y, int width, int height, bool canceled)
        {
            if (!isTouching) return;
            isTouching = false;
            element?.OnTouchStopped(!canceled && IsInside(x, y, width, height));
        }

        private static bool IsInside(int x, int y, int width, int height) => x >= 0 && y >= 0 && x <= width && y <= height;
    }
}
