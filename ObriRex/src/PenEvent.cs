/*
 * Callback contract for a pen: readiness and connection state, onGet methods that report pen
 * settings and identifiers, onSet methods that report whether a change succeeded, offline download
 * progress, and live dot delivery.
 */
namespace ObriRex
{
    public interface PenEvent
    {
        void onHIDGetReady(bool bReady);

        void onConnectionStatus(bool bConnected);

        void onGetPenLocalName(string localName);

        void onGetMacAddress(string macAddress);

        void onGetBatteryPower(short Data);

        void onGetUsedMemory(short Data);

        void onGetFWVersion(string strData);

        void onGetMCUFWVersion(string strData);

        void onGetAutoPowerOnMode(bool bSetOn);

        void onGetAutoPowerOffTime(short Data);

        void onGetBeepStatus(bool bSetOn);

        void onGetSensitivityLevel(short Data);

        void onGetPenColor(short Data);

        void onGetRTC(int Data);

        void onGetOfflineDataNo(int Data);

        /// <summary>
        /// The offline download sequence is reported in four steps: start, the downloaded dots with
        /// their count, end, and confirmation of receipt.
        /// </summary>
        void onStartDownloadOfflineData(bool bStart);

        void onFinishDownloadOfflineData(Dot[] lpdot, int count);

        void onEndOfDownloadOfflineData(bool bEnd);

        void onConfirmReceiveOfflineData(bool bSuccess);

        void onRemoveOfflineData(bool bRemoved);

        /// <summary>
        /// Each onSet callback below reports, as a bool, whether the matching setting change
        /// succeeded.
        /// </summary>
        void onSetPenLocalName(bool bsuccess);

        void onSetAutoPowerOnMode(bool bsuccess);

        void onSetAutoPowerOffTime(bool bsuccess);

        void onSetBeepStatus(bool bsuccess);

        void onSetSensitivityLevel(bool bsuccess);

        void onSetPenColor(bool bsuccess);

        void onWriteRTC(bool bsuccess);

        /// <summary>
        /// Live dots arrive here one at a time, each with a count.
        /// </summary>
        void onReceiveDot(Dot dot, int count);

        void onReceiveDotTest(string DotData);

        void onGetPressureCalibrationData(uint LData, uint HData);

        void onGetCustomerID(uint ID1, uint ID2);

        void onGetElementCode(uint OID, uint SID, int Size);

        void onGetOID4ElementCode(long index);

        void onSetElementCode(bool bSuccess);

        void OnGetOIDType(uint oType);

        void OnSetOIDType(bool bSuccess);

        void onUpDown(bool isUp, int count);
    }
}
