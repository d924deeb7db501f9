// Stand-in for the outside settings controls library: each control is a plain subclass of the WPF
// control it stands for, so the tabs' views build and show; none of the library's effect logic is here.
using System.Windows.Controls;

namespace ObnenexSettingsWPFControls
{
    public class AudioSessionVuMeter : ProgressBar { }
    public class WindowsVolumeSlider : Slider { }
    public class ObnenexSettingsSlider : Slider { }
    public class ObnenexSettingsOnOff : CheckBox { }
    public class ObnenexSettingsReverbComboBox : ComboBox { }
    public class ObnenexSettingsReset : Button { }
    public class ProfileResetButton : Button { }
    public class ProfileRadioButton : RadioButton { }
}

namespace AudioDeviceManager
{
    public class LoopBackCheckBox2Devices : CheckBox { }
}
