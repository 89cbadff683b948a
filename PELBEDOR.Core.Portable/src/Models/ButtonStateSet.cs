/*
 * Holds one image per button state and returns the image for a requested state. Images are passed
 * in through the constructors or loaded as embedded resources by FromResource, which derives four
 * resource names from one base path.
 */
using Xamarin.Forms;

namespace PELBEDOR.Core.Portable.Models {
    public class ButtonStateSet : IButtonStateSet {
        private ImageSource ImageSourceNormal { get; set; }
        private ImageSource ImageSourceSelected { get; set; }
        private ImageSource ImageSourceDisabled { get; set; }
        private ImageSource ImageSourceOnPress { get; set; }

        public ButtonStateSet() {
            this.ImageSourceNormal = null;
            this.ImageSourceDisabled = null;
            this.ImageSourceSelected = null;
            this.ImageSourceOnPress = null;
        }

        /// <summary>
        /// The one image serves every state, so the button looks the same whether tapped, selected
        /// or disabled.
        /// </summary>
        public ButtonStateSet(ImageSource source) {
            this.ImageSourceNormal = source;
            this.ImageSourceDisabled = source;
            this.ImageSourceSelected = source;
            this.ImageSourceOnPress = source;
        }

        public ButtonStateSet(ImageSource sourceNormal, ImageSource sourceSelected, ImageSource sourceDisabled, ImageSource sourceOnPress) {
            this.ImageSourceNormal = sourceNormal;
            this.ImageSourceDisabled = sourceDisabled;
            this.ImageSourceSelected = sourceSelected;
            this.ImageSourceOnPress = sourceOnPress;
        }

        /// <summary>
        /// Any other state value falls back to the normal image, which is null when the
        /// parameterless constructor was used.
        /// </summary>
        public ImageSource GetImageSourceForState(PelbedorButtonStates state) {
            switch (state) {
                case PelbedorButtonStates.Normal:
                    return ImageSourceNormal;
                case PelbedorButtonStates.Selected:
                    return ImageSourceSelected;
                case PelbedorButtonStates.Disabled:
                    return ImageSourceDisabled;
                case PelbedorButtonStates.Tapped:
                    return ImageSourceOnPress;
            }

            return ImageSourceNormal;
        }

        /// <summary>
        /// Uses the default suffixes: for a base path "Images.play_" it loads
        /// Images.play_normal.png, Images.play_select.png, Images.play_disabled.png and
        /// Images.play_tap.png.
        /// </summary>
        public static ButtonStateSet FromResource(string baseRessourcePath) {
            return FromResource(baseRessourcePath, "normal", "select", "disabled", "tap");
        }

        /// <summary>
        /// Keys are appended straight to the base path with no separator, so the base path must
        /// already end with one. The constructor takes its images in the order normal, selected,
        /// disabled, pressed.
        /// </summary>
        public static ButtonStateSet FromResource(string baseRessourcePath, string normalKey, string selectedKey, string disabledKey, string onPressKey) {
            var normal = ImageSource.FromResource(baseRessourcePath + normalKey + ".png");
            var selected = ImageSource.FromResource(baseRessourcePath + selectedKey + ".png");
            var disabled = ImageSource.FromResource(baseRessourcePath + disabledKey + ".png");
            var onPress = ImageSource.FromResource(baseRessourcePath + onPressKey + ".png");

            return new ButtonStateSet(normal, selected, disabled, onPress);
        }
    }
}
