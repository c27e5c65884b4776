using TalvaTo.Tarmac.PlugIns;

namespace TalvaTo.Tarmac.ABS.PlugIn
{
    /// <summary>
    /// The hooks whose abilities ABS reports as off: empty text, nothing done.
    /// </summary>
    public partial class ABSPlugin
    {
        /// <summary>
        /// These hooks have to exist to satisfy the add-on interface. Because their abilities are
        /// off, they do nothing.
        /// </summary>
        public void UpdatePlugIn()
        {
        }

        public void HandlePlugInSettingsMenuClick(int menuId)
        {
        }

        public string GetStatusBarText()
        {
            return string.Empty;
        }

        /// <summary>
        /// Each text hook returns an empty string rather than null, so the host can show it without
        /// a null check.
        /// </summary>
        public string GetSensorExtraTextLine1(int controllerIndex, int sensorIndex)
        {
            return string.Empty;
        }

        public string GetSensorExtraTextLine2(int controllerIndex, int sensorIndex)
        {
            return string.Empty;
        }

        public string GetSensorExtraTextLine3(int controllerIndex, int sensorIndex)
        {
            return string.Empty;
        }

        public string GetSensorExtraTextLine4(int controllerIndex, int sensorIndex)
        {
            return string.Empty;
        }

        public string GetControllerExtraTextLine1(int controllerIndex)
        {
            return string.Empty;
        }

        public string GetControllerExtraTextLine2(int controllerIndex)
        {
            return string.Empty;
        }

        public TarmacDialogResult ShowSettingsDialog(int controllerIndex, object xamlRoot)
        {
            // Success with Nop means no dialog was shown and nothing changed, so the host has
            // nothing to apply.
            return new TarmacDialogResult { Success = true, ResultType = TarmacDialogResultType.Nop, Message = string.Empty };
        }

        public void LoadSettings()
        {
        }
    }
}
