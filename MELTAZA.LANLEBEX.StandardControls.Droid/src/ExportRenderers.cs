using MELTAZA.LANLEBEX.StandardControls;
using MELTAZA.LANLEBEX.StandardControls.Droid;
using MELTAZA.LANLEBEX.StandardControls.Droid.OBCameraRecorder;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

// The renderer of each control; OBTextCell and OBVideoView export theirs in their own files.
[assembly: ExportRenderer(typeof(OBButton), typeof(OBButtonRenderer))]
[assembly: ExportRenderer(typeof(OBTextButton), typeof(OBTextButtonRenderer))]
[assembly: ExportRenderer(typeof(OBLabel), typeof(OBLabelRenderer))]
[assembly: ExportRenderer(typeof(Entry), typeof(OBEntryRenderer))]
[assembly: ExportRenderer(typeof(OBListView), typeof(OBListViewRenderer))]
[assembly: ExportRenderer(typeof(OBEditableListView), typeof(OBEditableListViewRenderer))]
[assembly: ExportRenderer(typeof(OBPicker), typeof(OBPickerRenderer))]
[assembly: ExportRenderer(typeof(OBSwitch), typeof(OBSwitchRenderer))]
[assembly: ExportRenderer(typeof(OBSwitchImage), typeof(OBSwitchButtonRenderer))]
[assembly: ExportRenderer(typeof(OBClickableStackLayout), typeof(OBClickableStackLayoutRenderer))]
[assembly: ExportRenderer(typeof(MELTAZA.LANLEBEX.StandardControls.OBCameraRecorder), typeof(OBCameraRecorderRenderer))]
