/*
 * Declares what a plug-in must provide: OnTarmacInitialize receives the host interface and the
 * plug-in's path and returns its ability flags, OnTarmacUninitialize is its counterpart, and the
 * other members let the host fetch status and extra text, menus and enabled or authorized state,
 * and route menu clicks and settings dialogs.
 */
using System.Collections.Generic;

namespace TalvaTo.Tarmac.PlugIns
{
    public class TarmacDialogResult
    {
        public bool Success { get; set; }
        public TarmacDialogResultType ResultType { get; set; }
        /// <summary>
        /// Nullable, so a result may carry no text at all.
        /// </summary>
        public string? Message { get; set; }
    }

    public interface ITarmacPlugInInterface
    {
        TarmacPlugInAbility OnTarmacInitialize(ITarmacHostInterface hostInterface, string plugInPath);
        void OnTarmacUninitialize();

        void UpdatePlugIn();
        void HandlePlugInSettingsMenuClick(int menuId);

        List<TarmacMenuItem> GetSensorActionMenuItems(int controllerIndex, int sensorIndex);
        void HandleSensorActionMenuClick(int controllerIndex, int sensorIndex, int menuId);

        string GetStatusBarText();

        bool GetIsEnabled();
        void SetIsEnabled(bool status);
        bool GetIsAuthorized();

        string GetSensorExtraTextLine1(int controllerIndex, int sensorIndex);
        string GetSensorExtraTextLine2(int controllerIndex, int sensorIndex);
        string GetSensorExtraTextLine3(int controllerIndex, int sensorIndex);
        string GetSensorExtraTextLine4(int controllerIndex, int sensorIndex);

        string GetControllerExtraTextLine1(int controllerIndex);
        string GetControllerExtraTextLine2(int controllerIndex);

        /// <summary>
        /// xamlRoot is untyped object, the same as what the host's GetXamlRoot returns.
        /// </summary>
        TarmacDialogResult ShowSettingsDialog(int controllerIndex, object xamlRoot);
        void LoadSettings();

        void SetLicense(string licenseKey);
    }
}
