// Placeholders for classes written on other branches (Form_scale, user_info, SDserver, the IND880 IO
// reference, scaleData, ...), with only the members the Gui base classes use, so that they build here.
// This file is replaced at merge by the real classes and deleted then.
namespace ShareData
{
    public static class SDserver
    {
        public static object sds = null;
        public static string GetSharedData(string name) { return ""; }
        public static bool SetSharedData(string name, string value) { return false; }
    }
}

namespace IND880.Advance.APIClient.APIServiceIOReference
{
    public enum enumElectricalLevel { Lo, HiHi }
}

namespace WELTADOR.Common
{
    public class scaleData { }
}

namespace DataAccess
{
    public class UserInfo
    {
        public string Name;
        public string Grade;
        public string Password;
    }

    public static class user_info
    {
        public static UserInfo Get(string name) { return null; }
    }

    public class MaterialInfo
    {
        public string Material_Code;
        public string Material_Name;
    }

    public class MixTaskInfo { }
    public class GateValue { }
    public class GateInfo { }
}

namespace WELTADOR.Gui
{
    using IND880.Advance.APIClient.APIServiceIOReference;

    public class Form_scale
    {
        public static Form_scale formScale = new Form_scale();

        public enumElectricalLevel GetLocalIOLevel(byte slot, byte num) { return enumElectricalLevel.Lo; }
        public void SetLocalIOLevel(byte slot, byte num, enumElectricalLevel level) { }
        public enumElectricalLevel GetRemoteIOLevel(byte slot, byte num) { return enumElectricalLevel.Lo; }
        public void SetRemoteIOLevel(byte slot, byte num, enumElectricalLevel level) { }
        public void ShowWarningLed(InitGlobalVars.WARNLED led) { }
        public void DoScaleReflash() { }
        public bool DoScaleSelectCmd(int scale, bool errorPromptFlag) { return false; }
        public bool DoScaleSelectNextCmd(bool errorPromptFlag) { return false; }
        public bool DoScaleZeroCmd(int scaleNo, bool errorPromptFlag) { return false; }
        public bool DoScalePushButtonTare(int scaleNo, bool errorPromptFlag) { return false; }
        public bool DoScaleKeyboardTare(string tare, bool errorPromptFlag) { return false; }
        public bool DoScaleClearTare(int scaleNo, bool errorPromptFlag) { return false; }
        public bool DoScaleDisplayBlankSwitch(bool blankDisplayFlag) { return false; }
        public int GetScaleCount() { return 0; }
        public int GetActiveScaleNo() { return 0; }
        public string GetScaleDisplayUint() { return ""; }
        public string GetScaleDisplayUint(int scaleNum) { return "kg"; }
        public string GetScaleDisplayGross() { return "0"; }
        public string GetScaleDisplayTare() { return "0"; }
        public string GetScaleDisplayNet() { return "0"; }
        public string[] GetScaleDisplayGNTUTSinfo() { return null; }
        public void SetTargetWeight(float w1, float w2, float w3, string unit) { }
        public void SetAnalogParam(float target, float max, float min, float speed1, float speed2, float speed3) { }
        public double GetScaleIncrement(int scale) { return 0; }
        public bool IsScaleNetMode() { return false; }
        public bool IsScaleMotion() { return false; }
        public bool IsScaleOverCapacity() { return false; }
        public bool IsScaleUnderZero() { return false; }
        public bool IsScaleInvalidStatus() { return false; }
        public bool IsScaleWeightDisplayBlank() { return false; }
        public bool CheckScaleCapacity() { return false; }
        public void setScaleData(WELTADOR.Common.scaleData[] sd, int current_sc) { }
    }
}
