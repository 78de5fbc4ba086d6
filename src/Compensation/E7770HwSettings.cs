using Keysight.UXM.Platform.CIU;

using System.Reflection;

namespace E7770CalFileLibrary.Compensation
{
    /// <summary>
    /// Template class for hardware to be used with the E7770.
    /// </summary>
    /// <remarks>
    /// In practice, only configurable value should be used to create instances 
    /// of this template. For example, ConfigValue&lt;double&gt; or ConfigValue&lt;ConnectionOption&gt;
    /// </remarks>
    /// <typeparam name="T">The type of the configurable value.</typeparam>
    public struct ConfigValue<T>
    {
        /// <summary>
        /// ConfigValue is a struct, so a field copy is modified only if it is written back into its
        /// owner. HwSettings.clear relies on that write-back.
        /// </summary>
        private T m_value;
        private bool m_isSet;

        /// <summary>
        /// The value to be assigned to the hardware settings.
        /// </summary>
        public T val
        {
            get { return m_value; }
            // Any assignment, even of default(T), marks the value as set.
            set { m_value = value; m_isSet = true; }
        }

        /// <summary>
        /// Whether the value of the hardware setting has been set.
        /// </summary>
        public bool isSet { get { return m_isSet; } }

        /// <summary>
        /// Clears the flag indicating whether the setting has been assigned.
        /// </summary>
        public void clear() { m_isSet = false; }
    }


    /// <summary>
    /// Base class for any hardware settings to be applied to the E7770.
    /// </summary>
    public abstract class HwSettings
    {
        /// <summary>
        /// Clears the flag indicating that the hardware setting has been modified,
        /// and, if the hardware setting has subsettings, those settings and their
        /// own settings are cleared as well.
        /// </summary>
        public void clear()
        {
            // GetFields with no arguments returns only public instance fields, so private state is
            // never cleared. A field whose type has no public method named "clear" is left as it
            // is.
            foreach (FieldInfo fInfo in this.GetType().GetFields())
            {
                // For a struct field, GetValue returns a boxed copy; Invoke clears that box, and
                // SetValue writes it back. Without the SetValue step, clearing a ConfigValue would
                // have no effect.
                object fieldValue = fInfo.GetValue(this);
                // Type.GetMethod throws AmbiguousMatchException if a field type has more than one
                // public overload named "clear".
                MethodInfo mInfo = fInfo.FieldType.GetMethod("clear");
                // For a class-typed field that holds null, Invoke on an instance method throws
                // TargetException.
                if (mInfo != null) { mInfo.Invoke(fieldValue, null); }
                fInfo.SetValue(this, fieldValue);
            }
        }
    }

    /// <summary>
    /// Class representing all the hardware-level settings that would be modified by
    /// the UC test calibration.
    /// </summary>
    /// <remarks>These are settings that are applied in the UC test to achieve the appropriate
    /// output power for a specific strain at a given frequency.</remarks>
    public class UCHwSettings : HwSettings
    {
        /// <summary>
        /// Attenuation setting for VATT1_UC
        /// </summary>
        public ConfigValue<double> VATT1UC_dB;

        /// <summary>
        /// DAC setting for instrument VATT2_UC
        /// </summary>
        public ConfigValue<double> VATT2UC_DAC;

        /// <summary>
        /// DAC setting for instrument VATT3_UC
        /// </summary>
        public ConfigValue<double> VATT3UC_DAC;

        /// <summary>
        /// Attenuation setting for VATT2_UC from the cal files
        /// </summary>
        public ConfigValue<double> VATT2UC_dB;

        /// <summary>
        /// Attenuation setting for VATT3_UC from the cal files
        /// </summary>
        public ConfigValue<double> VATT3UC_dB;

        /// <summary>
        /// P1dBBackOff setting for VATT1_UC
        /// </summary>
        public ConfigValue<double> VATT1UC_P1dBBackoff;

        /// <summary>
        /// P1dBBackOff setting for VATT2_UC
        /// </summary>
        public ConfigValue<double> VATT2UC_P1dBBackoff;

        /// <summary>
        /// P1dBBackOff setting for VATT3_UC
        /// </summary>
        public ConfigValue<double> VATT3UC_P1dBBackoff;

        /// <summary>
        /// SensitivityOffset setting for VATT2_UC
        /// </summary>
        public ConfigValue<double> VATT2UC_SensitivityOffset;

        /// <summary>
        /// SensitivityOffset setting for VATT3_UC
        /// </summary>
        public ConfigValue<double> VATT3UC_SensitivityOffset;

        /// <summary>
        /// Relative response setting for VATT1_UC
        /// </summary>
        public ConfigValue<double> VATT1UC_RelativeResponse;

        /// <summary>
        /// AmpPath response setting for UC test
        /// </summary>
        public ConfigValue<double> UCAmpPathResponse;
        /// <summary>
        /// AttenPath response setting for UC test
        /// </summary>
        public ConfigValue<double> UCAttenPathResponse;

        /// <summary>
        /// AmpPath response setting for UC test at front panel
        /// </summary>
        public ConfigValue<double> UCAmpPathResponse_FrontPanel;
        /// <summary>
        /// AttenPath response setting for UC test at front panel
        /// </summary>
        public ConfigValue<double> UCAttenPathResponse_FrontPanel;

        /// <summary>
        /// UCPath setting
        /// </summary>
        public ConfigValue<ConnectionOption> UCPath;
    }

    /// <summary>
    /// Class representing all the hardware-level settings that would be modified by
    /// the DC test calibration.
    /// </summary>
    /// <remarks>These are settings that are applied in the DC test to achieve the appropriate
    /// input power for a specific strain at a given frequency.</remarks>
    public class DCHwSettings : HwSettings
    {
        /// <summary>
        /// Attenuation setting for VATT1_DC
        /// </summary>
        public ConfigValue<double> VATT1DC_DAC;
        /// <summary>
        /// Attenuation setting for VATT2_DC
        /// </summary>
        public ConfigValue<double> VATT2DC_DAC;
        /// <summary>
        /// Attenuation setting for VATT3_DC
        /// </summary>
        public ConfigValue<double> VATT3DC_DAC;

        /// <summary>
        /// Attenuation setting for VATT1_DC from cal files
        /// </summary>
        public ConfigValue<double> VATT1DC_dB;
        /// <summary>
        /// Attenuation setting for VATT2_DC from cal files
        /// </summary>
        public ConfigValue<double> VATT2DC_dB;
        /// <summary>
        /// Attenuation setting for VATT3_DC from cal files
        /// </summary>
        public ConfigValue<double> VATT3DC_dB;
        /// <summary>
        /// Attenuation setting for VATT4_DC from cal files
        /// </summary>
        public ConfigValue<double> VATT4DC_dB;

        /// <summary>
        /// P1dBBackOff setting for VATT1_DC
        /// </summary>
        public ConfigValue<double> VATT1DC_P1dBBackoff;
        /// <summary>
        /// P1dBBackOff setting for VATT2_DC
        /// </summary>
        public ConfigValue<double> VATT2DC_P1dBBackoff;
        /// <summary>
        /// P1dBBackOff setting for VATT3_DC
        /// </summary>
        public ConfigValue<double> VATT3DC_P1dBBackoff;
        /// <summary>
        /// P1dBBackOff setting for VATT4_DC
        /// </summary>
        public ConfigValue<double> VATT4DC_P1dBBackoff;

        /// <summary>
        /// SensitivityOffset setting for VATT1_DC
        /// </summary>
        public ConfigValue<double> VATT1DC_SensitivityOffset;
        /// <summary>
        /// SensitivityOffset setting for VATT2_DC
        /// </summary>
        public ConfigValue<double> VATT2DC_SensitivityOffset;
        /// <summary>
        /// SensitivityOffset setting for VATT3_DC
        /// </summary>
        public ConfigValue<double> VATT3DC_SensitivityOffset;

        /// <summary>
        /// Attenuation path response setting for the DC test
        /// </summary>
        public ConfigValue<double> DCAttenPathResponse;

        /// <summary>
        /// Attenuation path response setting for the DC test at the front panel
        /// </summary>
        public ConfigValue<double> DCAttenPathResponse_FrontPanel;
    }

    /// <summary>
    /// Template class for all hardware settings to be modified for the E7770.
    /// </summary>
    public class E7770HwSettings : HwSettings
    {
        /// <summary>
        /// P1dBBackOff setting for LOAtt1
        /// </summary>
        public ConfigValue<double> LOAtt1_P1dBBackoff;
        /// <summary>
        /// P1dBBackOff setting for LOAtt2
        /// </summary>
        public ConfigValue<double> LOAtt2_P1dBBackoff;

        /// <summary>
        /// Attenuation setting for LOAtt1 from cal files
        /// </summary>
        public ConfigValue<double> LOAtt1_dB;
        /// <summary>
        /// Attenuation setting for LOAtt2 from cal files
        /// </summary>
        public ConfigValue<double> LOAtt2_dB;

        /// <summary>
        /// LODetTargetPower setting
        /// </summary>
        public ConfigValue<double> LODetTarget;

        /// <summary>
        /// LOPowerLevel setting
        /// </summary>
        public ConfigValue<double> LOPower;

        /// <summary>
        /// Hardware settings which are specific to the UC test
        /// </summary>
        public UCHwSettings UcHwSettings;
        /// <summary>
        /// Hardware settings which are specific to the DC test
        /// </summary>
        public DCHwSettings DcHwSettings;

        /// <summary>
        /// Default constructor, creates instances of its child UCHwSettings and DCHwSettings
        /// </summary>
        public E7770HwSettings()
        {
            UcHwSettings = new UCHwSettings();
            DcHwSettings = new DCHwSettings();
        }

        /// <summary>
        /// Constructor with already created UCHwSettings and DCHwSettings objects
        /// </summary>
        /// <param name="ucHwSettings">Hardware settings which are specific to the UC test</param>
        /// <param name="dcHwSettings">Hardware settings which are specific to the DC test</param>
        public E7770HwSettings(UCHwSettings ucHwSettings, DCHwSettings dcHwSettings)
        {
            // The supplied objects are shared by reference, not copied, so later changes made
            // through either reference are visible to both. A null argument leaves that field
            // null.
            UcHwSettings = ucHwSettings;
            DcHwSettings = dcHwSettings;
        }

        /// <summary>
        /// Constructor with an already created UCHwSettings, will create a new DCHwSettings
        /// </summary>
        /// <param name="ucHwSettings">Hardware settings which are specific to the UC test</param>
        public E7770HwSettings(UCHwSettings ucHwSettings)
        {
            UcHwSettings = ucHwSettings;
            DcHwSettings = new DCHwSettings();
        }

        /// <summary>
        /// Constructor with an already created DCHwSettings, will create a new UCHwSettings
        /// </summary>
        /// <param name="dcHwSettings">Hardware settings which are specific to the DC test</param>
        public E7770HwSettings(DCHwSettings dcHwSettings)
        {
            UcHwSettings = new UCHwSettings();
            DcHwSettings = dcHwSettings;
        }
    }
}
