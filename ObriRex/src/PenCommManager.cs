/*
 * Drives a USB pen through a request and reply protocol. Each public Get/Set method calls an
 * AppToPen_ method that builds a fixed-size packet in the shared g_InputByte buffer and writes it
 * with WriteUSB. The PenToApp_ methods handle the pen's replies, usually a status byte where zero
 * means success, and pass the results to the cb callback object. Some replies also update shared
 * state that later decoding relies on: the sensitivity level, the color index, gXYDataFormat, and
 * the pen geometry used by the angle-to-offset helpers. Offline records held in gOfflineDataByte1
 * are split when the end-of-transfer reply arrives, and SplitData_new turns live dot packets into
 * a stroke record in g_CompressData.
 */
using System;

namespace ObriRex
{
    public partial class PenCommManager
    {
        /**********************************************
        USB Device Control
        ***********************************************/
        private bool PenToApp_ConnectionStatus(byte bConnected)
        {

            // Any nonzero byte counts as connected, and the return value mirrors that.
            if (bConnected != 0)
            {
                cb.onConnectionStatus(true);
                // These requests go out as soon as the pen connects. Their answers arrive later
                // through PenToApp_GetSensitivityLevel and PenToApp_GetSmartPenType, and the
                // second of these sets the pen geometry read by AngleToOffsetX and AngleToOffsetY.
                GetSensitivityLevel();
                GetSmartPenType();
                
                return true;
            }
            else
            {
                cb.onConnectionStatus(false);
            }
            return false;
        }

        /// <summary>
        /// Sends a packet with one data byte and returns false without writing when g_hUSBDevice is
        /// -1. Get requests put 0xff in the data byte.
        /// </summary>
        private bool AppToPen_Command(byte Cmd, byte bNo)
        {
            if (g_hUSBDevice != -1)
            {
                // The whole buffer is cleared so that bytes from a longer earlier packet, such as
                // a name, do not trail behind this one. g_InputByte is shared by every sender, so
                // each packet is written before the next one is built.
                for (int i = 0; i < MAXINPUTLENGTH; i++)
                {
                    g_InputByte[i] = 0;
                }
                // Byte 1 is always 0xcf and byte 0 stays zero. Byte 2 counts the command byte, the
                // length byte and the data, so it is byte 4 plus two in every packet built here: 3
                // for one data byte.
                g_InputByte[1] = 0xcf;
                g_InputByte[2] = 3;
                g_InputByte[3] = Cmd;
                g_InputByte[4] = 1;
                g_InputByte[5] = bNo;

                return WriteUSB(g_hUSBDevice, g_InputByte, MAXINPUTLENGTH, out g_WriteNum);
            }
            return false;
        }



        public void GetPenLocalName()
        {
            AppToPen_GetLocalName();
        }

        private bool AppToPen_GetLocalName()
        {
            return AppToPen_Command(0xa0, 0xff);
        }

        private void PenToApp_GetLocalName(string strData)
        {
            cb.onGetPenLocalName(strData);
        }

        public void SetPenLocalName(String newLocalName)
        {
            AppToPen_SetLocalName(newLocalName);
        }

        private bool AppToPen_SetLocalName(string strData)
        {
            // The limit counts characters, not encoded bytes, so 19 characters is the longest name
            // accepted. A null name throws here before the device is checked.
            if (strData.Length >= 20)
            {
                return false;
            }
            /*Character encoding conversion*/
            byte[] bytes = System.Text.Encoding.Default.GetBytes(strData);


            if (g_hUSBDevice != -1)
            {
                for (int i = 0; i < MAXINPUTLENGTH; i++)
                {
                    g_InputByte[i] = 0;
                }
                g_InputByte[1] = 0xcf;
                // For a 5-byte encoded name, byte 2 is 7 and byte 4 is 5.
                g_InputByte[2] = (byte)(bytes.Length + 2);
                g_InputByte[3] = 0xa2;
                g_InputByte[4] = (byte)(bytes.Length);

                // The declared length and the loop both use the encoded byte count, so every
                // byte of a multi-byte name is copied.
                for (int i = 0; i < bytes.Length; i++)
                {
                    g_InputByte[5 + i] = bytes[i];
				}

                return WriteUSB(g_hUSBDevice, g_InputByte, MAXINPUTLENGTH, out g_WriteNum);
			}
			return false;
        }

        private bool PenToApp_SetLocalName(byte result)
        {
            // A zero result means the pen accepted the name; any other code reports false.
            if(result == 0)
            {
                cb.onSetPenLocalName(true);
                return true;
            }
            else 
            {
                cb.onSetPenLocalName(false);
            }
            return false;
		}

        public void GetMacAddress()
        {
            AppToPen_GetMacAddress();
        }

        private bool AppToPen_GetMacAddress()
        {
            return AppToPen_Command(0xa4, 0xff);
        }

        private void PenToApp_GetMacAddress(string strData)
        {
            cb.onGetMacAddress(strData);
        }

        public void GetFWVersion()
        {
            AppToPen_GetFWVersion();
        }

        private bool AppToPen_GetFWVersion()
        {
            return AppToPen_Command(0xa6, 0xff);
        }

        private void PenToApp_GetFWVersion(string strData)
        {
            cb.onGetFWVersion(strData);
		}

        public void GetMCUFWVersion()
        {
            AppToPen_GetMCUFWVersion();
        }

        private bool AppToPen_GetMCUFWVersion()
        {
            return AppToPen_Command(0xda, 0xff);
        }

        private void PenToApp_GetMCUFWVersion(string strData)
        {
            cb.onGetMCUFWVersion(strData);
        }

        public void GetBatteryPower()
        {
            AppToPen_GetBatteryPower();
        }

        private bool AppToPen_GetBatteryPower()
        {
            return AppToPen_Command(0xa8, 0xff);
        }

        private void PenToApp_GetBatteryPower(Int16 Data)
        {
            cb.onGetBatteryPower(Data);
        }

        public void GetUsedMemory()
        {
            AppToPen_GetUsedMemory();
        }

        private bool AppToPen_GetUsedMemory()
        {
            return AppToPen_Command(0xb6, 0xff);
        }

        private void PenToApp_GetUsedMemory(Int16 Data)
        {
            cb.onGetUsedMemory(Data);
        }

        public void GetAutoPowerOffTime()
        {
            AppToPen_GetPowerOffTime();
        }

        private bool AppToPen_GetPowerOffTime()
        {
            return AppToPen_Command(0xb0, 0xff);
        }

        private void PenToApp_GetPowerOffTime(Int16 Data)
        {
            cb.onGetAutoPowerOffTime(Data);
        }

        public void SetAutoPowerOffTime(Int16 offtime)
        {
            // A negative offtime wraps to a large uint in this cast and is then rejected by the
            // range check.
            AppToPen_SetPowerOffTime((uint)offtime);
        }

        private bool AppToPen_SetPowerOffTime(uint offtime)
        {
            if (g_hUSBDevice != -1)
            {
                for (int i = 0; i < MAXINPUTLENGTH; i++)
                {
                    g_InputByte[i] = 0;
				}
                g_InputByte[1] = 0xcf;
                g_InputByte[2] = 4;
                g_InputByte[3] = 0xb2;
                g_InputByte[4] = 2;
                // Times above 120 return false and nothing is sent. The check runs after the
                // header is filled in, so the buffer is left partly built.
                if (offtime > 120)
                {
                    return false;
                }
                
                // The time goes out low byte first: 90 gives 0x5A then 0x00.
                g_InputByte[5] = (byte)(offtime % 0x100);
                g_InputByte[6] = (byte)(offtime / 0x100);

                return WriteUSB(g_hUSBDevice, g_InputByte, MAXINPUTLENGTH, out g_WriteNum);
            }
            return false;
        }

        private bool PenToApp_SetPowerOffTime(byte result)
        {
            if (result == 0)
            {
                cb.onSetAutoPowerOffTime(true);
                return true;
            }
            else
            {
                cb.onSetAutoPowerOffTime(false);
            }
            return false;

		}

        public void GetPressureCalibrationData()
        {
            AppToPen_GetPressureCalibrationData();
        }

        private bool AppToPen_GetPressureCalibrationData()
        {
            return AppToPen_Command(0xd8, 0xff);
        }

        private void PenToApp_GetPressureCalibrationData(uint LData, uint HData)
        {
            cb.onGetPressureCalibrationData( LData, HData);
        }

        public void GetCustomerID()
        {
            AppToPen_GetCustomerID();
        }

        private bool AppToPen_GetCustomerID()
        {
            return AppToPen_Command(0xdc, 0xff);
        }

        private void PenToApp_GetCustomerID(uint ID1, uint ID2)
        {
            cb.onGetCustomerID(ID1, ID2);
        }

        private void SetCustomerID(uint ID1, uint ID2)
        {
            AppToPen_SetCustomerID( ID1,  ID2);
        }

        private bool AppToPen_SetCustomerID(uint ID1, uint ID2)
        {
            if (g_hUSBDevice != -1)
            {
                for (int i = 0; i < MAXINPUTLENGTH; i++) {
                    g_InputByte[i] = 0;
                }
                g_InputByte[1] = 0xcf;
                g_InputByte[2] = 6;
                g_InputByte[3] = 0xde;
                g_InputByte[4] = 4;
                // Each ID is sent as two bytes, low byte first, so only its low 16 bits reach the
                // pen. 0x1234 becomes 0x34, 0x12, and 0x12345 becomes 0x45, 0x23.
                g_InputByte[5] = (byte)(ID1 % 0x100);
                g_InputByte[6] = (byte)(ID1 / 0x100);
                g_InputByte[7] = (byte)(ID2 % 0x100);
                g_InputByte[8] = (byte)(ID2 / 0x100);

                return WriteUSB(g_hUSBDevice, g_InputByte, MAXINPUTLENGTH, out g_WriteNum);
            }
            return false;
        }

        private bool PenToApp_SetCustomerID(byte result)
        {
            // Unlike the other setter replies, this one raises no callback and reports only
            // through its return value.
            if (result == 0)
            {
                return true;
            }
            return false;
		}

        public void GetElementCode()
        {
            AppToPen_GetElementCode();
        }

        private bool AppToPen_GetElementCode()
        {
            return AppToPen_Command(0xe0, 0xff);
        }

        private void PenToApp_GetElementCode(uint OID, uint SID, int Size)
        {
            // Size picks the XY data format: 0 maps to 1, 1 to 2 and 2 to 0, and any other size
            // leaves gXYDataFormat unchanged. SetElementCode applies the same mapping, so reading
            // and setting agree.
            switch (Size)
            {
                case 0:
                    gXYDataFormat = 1;
                    break;

                case 1:
                    gXYDataFormat = 2;
                    break;

                case 2:
                    gXYDataFormat = 0;
                    break;

                default:
                    break;
            }

            cb.onGetElementCode(OID, SID, Size);
        }

        private void PenToApp_GetElementCode(long index)
        {
            // A reply that carries a single index goes to onGetOID4ElementCode instead of
            // onGetElementCode.
            cb.onGetOID4ElementCode(index);
        }

        public void SetElementCode(uint OID, uint SID, int Size)
        {
            // The format switches as soon as the request is made, whether or not the write
            // succeeds or the pen later accepts it.
            AppToPen_SetElementCode(OID, SID, Size);
            switch (Size)
            {
                case 0:
                    gXYDataFormat = 1;
                    break;

                case 1:
                    gXYDataFormat = 2;
                    break;

                case 2:
                    gXYDataFormat = 0;
                    break;

                default:
                    break;

            }

           
        }

        private bool AppToPen_SetElementCode(uint OID, uint SID, int Size)
        {
            if (g_hUSBDevice != -1)
            {
                for (int i = 0; i < MAXINPUTLENGTH; i++)
                {
                    g_InputByte[i] = 0;
                }
                g_InputByte[1] = 0xcf;
                g_InputByte[2] = 6;
                g_InputByte[3] = 0xe2;
                g_InputByte[4] = 4;
                // Size and OID are each cut to one byte, while SID is split low byte first. An OID
                // of 300 arrives as 44, and an SID of 0x0203 arrives as 0x03, 0x02.
                g_InputByte[5] = (byte)(Size);
                g_InputByte[6] = (byte)(OID);
                g_InputByte[7] = (byte)(SID % 0x100);
                g_InputByte[8] = (byte)(SID / 0x100);

                return WriteUSB(g_hUSBDevice, g_InputByte, MAXINPUTLENGTH, out g_WriteNum);
            }
            return false;
        }

        private bool PenToApp_SetElementCode(byte result)
        {
            if (result == 0)
            {
                cb.onSetElementCode(true);
                return true;
            }
            cb.onSetElementCode(false);
            return false;
        }

        public void GetAutoPowerOnMode()
        {
            AppToPen_GetPMode();
        }

        private bool AppToPen_GetPMode()
        {
            return AppToPen_Command(0xb8, 0xff);
        }

        private bool PenToApp_GetPMode(Int16 Data)
        {
            // Only a value of exactly 1 counts as on; every other value reports off and returns
            // false.
            if (Data == 1)
            {
                cb.onGetAutoPowerOnMode(true);
                return true;
            }
            else
            {
                cb.onGetAutoPowerOnMode(false);
                return false;
            }
        }

        public void SetAutoPowerOnMode(bool bSetOn)
        {
            byte bTrueFalse;
            if (bSetOn)
            {
                bTrueFalse = 1;
            }
            else
            {
                bTrueFalse = 0;
            }
            AppToPen_SetPMode(bTrueFalse);
        }

        private bool AppToPen_SetPMode(byte bsetOn)
        {
            if (g_hUSBDevice != -1)
            {
                for (int i = 0; i < MAXINPUTLENGTH; i++) {
                    g_InputByte[i] = 0;
                }


                g_InputByte[1] = 0xcf;
                g_InputByte[2] = 3;
                g_InputByte[3] = 0xba;
                g_InputByte[4] = 1;
                g_InputByte[5] = bsetOn;

                return WriteUSB(g_hUSBDevice, g_InputByte, MAXINPUTLENGTH, out g_WriteNum);
            }
            return false;

        }

        private bool PenToApp_SetPMode(byte result)
        {
            if (result == 0)
            {
                cb.onSetAutoPowerOnMode(true);
                return true;
            }
            else
            {
                cb.onSetAutoPowerOnMode(false);
                return false;
            }
            
		}

        public void GetBeepStatus()
        {
            AppToPen_GetBeepStatus();
        }

        private bool AppToPen_GetBeepStatus()
        {
            return AppToPen_Command(0xbC, 0xff);
        }

        private bool PenToApp_GetBeepStatus(Int16 Data)
        {
            // Same rule as the power-on mode: 1 is on and anything else is off.
            if (Data == 1)
            {
                cb.onGetBeepStatus(true);
                return true;
            }
            else
            {
                cb.onGetBeepStatus(false);
                return false;
            }
        }
        
        public void SetBeepStatus(bool bSetOn)
        {
            byte bTrueFalse;
            if (bSetOn)
            {
                bTrueFalse = 1;
            }
            else
            {
                bTrueFalse = 0;
            }
            AppToPen_SetBeepStatus(bTrueFalse);
        }

        private bool AppToPen_SetBeepStatus(byte bsetOn)
        {
            if (g_hUSBDevice != -1)
            {
                for (int i = 0; i < MAXINPUTLENGTH; i++)
                {
                    g_InputByte[i] = 0;
                }


                g_InputByte[1] = 0xcf;
                g_InputByte[2] = 3;
                g_InputByte[3] = 0xbe;
                g_InputByte[4] = 1;
                g_InputByte[5] = bsetOn;

                bool result = WriteUSB(g_hUSBDevice, g_InputByte, MAXINPUTLENGTH, out g_WriteNum);
                if (result)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        private bool PenToApp_SetBeepStatus(byte result)
        {
            if (result == 0)
            {
                cb.onSetBeepStatus(true);
                return true;
            }
            else
            {
                cb.onSetBeepStatus(false);
                return false;
            }
        }


        public void GetSensitivityLevel()
        {
            AppToPen_GetSensitivityLevel();
        }

        private bool AppToPen_GetSensitivityLevel()
        {
            return AppToPen_Command(0xd0, 0xff);
        }

        private void PenToApp_GetSensitivityLevel(Int16 Data)
        {
            // The level is cached before the callback runs, so gSensitivityLevel is already
            // current inside the callback.
            gSensitivityLevel = Data;
            cb.onGetSensitivityLevel(Data);
        }

        public void SetSensitivityLevel(Int16 level)
        {
            // The requested level waits in gtmpSLevel and is copied to gSensitivityLevel only when
            // the pen's reply reports success.
            gtmpSLevel = level;
            AppToPen_SetSensitivityLevel((uint)level);
        }

        private bool AppToPen_SetSensitivityLevel(uint level)
        {
            if (g_hUSBDevice != -1)
            {
                for (int i = 0; i < MAXINPUTLENGTH; i++)
                {
                    g_InputByte[i] = 0;
                }

                g_InputByte[1] = 0xcf;
                g_InputByte[2] = 3;
                g_InputByte[3] = 0xd2;
                g_InputByte[4] = 1;
                // Levels 0 to 4 are accepted. Larger values, including negatives that wrapped in
                // the uint cast, return false without a write.
                if (level > 4)
                {
                    return false;
                }
                g_InputByte[5] = (byte)(level);

                bool result = WriteUSB(g_hUSBDevice, g_InputByte, MAXINPUTLENGTH, out g_WriteNum);
                if (result)
                {
                    return true;
                }
            }
            return false;
        }
        private bool PenToApp_SetSensitivityLevel(byte result)
        {
            if (result == 0)
            {
                // Committing the pending level here makes gSensitivityLevel follow what the pen
                // confirmed rather than what was asked for.
                gSensitivityLevel = gtmpSLevel;
                cb.onSetSensitivityLevel(true);
                return true;
            }
            else
            {
                cb.onSetSensitivityLevel(false);
            }
            return false;
        }

        public void GetPenColor()
        {
            AppToPen_GetPenColor();
        }

        private bool AppToPen_GetPenColor()
        {
            return AppToPen_Command(0xd4, 0xff);
        }

        private void PenToApp_GetPenColor(Int16 Data)
        {
            cb.onGetPenColor(Data);
        }

        public void SetPenColor(Int16 ncolor)
        {
            AppToPen_SetPenColor((uint)ncolor);
        }

        private bool AppToPen_SetPenColor(uint ncolor)
        {
            if (g_hUSBDevice != -1)
            {
                for (int i = 0; i < MAXINPUTLENGTH; i++)
                {
                    g_InputByte[i] = 0;
                }

                g_InputByte[1] = 0xcf;
                g_InputByte[2] = 3;
                g_InputByte[3] = 0xd6;
                g_InputByte[4] = 1;
                // Color indexes 0 to 7 are accepted; anything higher returns false without a
                // write.
                if (ncolor > 7)
                {
                    return false;
                }
                g_InputByte[5] = (byte)ncolor;

                bool result = WriteUSB(g_hUSBDevice, g_InputByte, MAXINPUTLENGTH, out g_WriteNum);
                if (result)
                {
                    return true;
                }
            }
            return false;
        }

        private bool PenToApp_SetPenColor(byte result)
        {
            if (result == 0)
            {
                cb.onSetPenColor(true);
                return true;
            }
            else
            {
                cb.onSetPenColor(false);
            }
            return false;
        }

        private void PenToApp_SetCurrentPenColor(byte ColorIndex)
        {
            // The pen's current color index is only cached here; no callback is raised.
            gColorIndex = ColorIndex;
        }

        public void GetRTC()
        {
            AppToPen_GetRTCSet();
		}

        private void AppToPen_GetRTCSet()
        {

            AppToPen_Command(0xaa, 0xff);
        }

        private void PenToApp_GetRTCSet(int Data)
        {
            cb.onGetRTC(Data);
        }

        private long DateDiff(DateTime DateTime1, DateTime DateTime2)
        {
            // Returns the absolute difference in whole seconds: Duration drops the sign, and
            // fractions of a second are ignored. For 1 day 2 h 3 min 4.9 s this gives
            // ((1*24+2)*60+3)*60+4 = 93784.
            long dateDiffCount = 0;
            TimeSpan ts1 = new TimeSpan(DateTime1.Ticks);
            TimeSpan ts2 = new TimeSpan(DateTime2.Ticks);
            TimeSpan ts = ts1.Subtract(ts2).Duration();
            dateDiffCount = (((((ts.Days)*24 + ts.Hours) * 60) + ts.Minutes) * 60) + ts.Seconds;
            return dateDiffCount;
		}

        public void InitAndWriteRTC()
        {
            int nRTC;
            // Uses local time, and the base date is parsed under the current culture's rules.
            DateTime now = System.DateTime.Now;
            DateTime initTime = System.DateTime.Parse("2010-1-1");

            // The second count since the base date is narrowed to int, and one is added before it
            // goes to the pen.
            nRTC = (int)DateDiff(now, initTime);
            nRTC += 1;
            AppToPen_WriteRTC((int)nRTC);
        }
		
        public void WriteRTC(int nRTC)
        {
			AppToPen_WriteRTC(nRTC);
		}

        private bool AppToPen_WriteRTC(int nRTC)
        {
            if (g_hUSBDevice != -1)
            {
                for (int i = 0; i < MAXINPUTLENGTH; i++)
                {
                    g_InputByte[i] = 0;
                }

                g_InputByte[1] = 0xcf;
                g_InputByte[2] = 6;
                g_InputByte[3] = 0xac;
                g_InputByte[4] = 4;
                // The count goes out little-endian: 0x01020304 becomes 04, 03, 02, 01 in bytes 5
                // to 8.
                g_InputByte[5] = (byte)(nRTC & 0xff);
                g_InputByte[6] = (byte)((nRTC >> 8) & 0xff);
                g_InputByte[7] = (byte)((nRTC >> 16) & 0xff);
                g_InputByte[8] = (byte)((nRTC >> 24) & 0xff);


                WriteUSB(g_hUSBDevice, g_InputByte, MAXINPUTLENGTH, out g_WriteNum);

                return true;
            }
            return true;
        }

		
        private bool PenToApp_WriteRTC(byte result)
        {
            if (result == 0)
            {
                cb.onWriteRTC(true);
                return true;
            }
            else
            {
                cb.onWriteRTC(false);
            }
            return false;
        }

        public void GetSmartPenType()
        {
            AppToPen_GetSmartPenType();
        }

        private bool AppToPen_GetSmartPenType()
        {
            return AppToPen_Command(0xe4, 0xff);
        }

        private void PenToApp_GetSmartPenType(Int16 Data)
        {
            
            // Types 1 and 3 set PENLEN_DISTANCE and ANGLEOFFSET for the angle-to-offset helpers,
            // while types 0 and 2 keep whatever values were set before. Known types are reported
            // by model string through onReceiveDotTest, and unknown types as the raw number.
            switch (Data)
            {
                case 0:
                    cb.onReceiveDotTest("T101");
                    break;
                    
                case 1:
                    cb.onReceiveDotTest("T111");
                    PENLEN_DISTANCE = 2.9413;
                    ANGLEOFFSET = 180;
                    break;

                case 2:
                    cb.onReceiveDotTest("T112");
                    break;

                case 3:
                    cb.onReceiveDotTest("T101A");
                    PENLEN_DISTANCE = 4.3841;
                    ANGLEOFFSET = 17;
                    break;

                default:
                    cb.onReceiveDotTest("SmartPenType=" + Data.ToString());
                    break;
            }
        }

        #region OIDÁü¸† ŻęĘ§±è°ú żÂŽÉœĂÄÑÁŁŽÙ.

        public void GetOfflineDataNo()
        {
            AppToPen_GetOfflineDataNum();
        }

        private bool AppToPen_GetOfflineDataNum()
        {
            return AppToPen_Command(0xc0, 0xff);
        }

        private void PenToApp_GetOfflineDataNum(int count)
        {
            cb.onGetOfflineDataNo(count);
        }

        public void StartDownloadOfflineData()
        {
            AppToPen_StartToTransferOfflineData();
        }

        private bool AppToPen_StartToTransferOfflineData()
        {
            // Start and stop share command 0xc2; the data byte chooses the action, 0 to start and
            // 1 to stop.
            return AppToPen_Command(0xc2, 0);
        }

        public void StopDownloadOfflineData()
        {
            AppToPen_StopToTransferOfflineData();
        }

        private bool AppToPen_StopToTransferOfflineData()
        {
            return AppToPen_Command(0xc2, 1);
        }

        private void PenToApp_StartToTransferOfflineData(byte Status)
        {
            if (Status == 0)
            {
                cb.onStartDownloadOfflineData(true);
            }
            else
            {
                cb.onStartDownloadOfflineData(false);
            }
        }

        private void PenToApp_EndOfTransferOfflineData(byte Status)
        {
            // One record-sized buffer is reused and overwritten for each stored record.
            byte[] tmpByte = new byte[OFFLINE_RECORD_LENGTH];
            if (Status == 0)
            {
                // Success is reported before parsing starts, so the caller hears of the end of
                // transfer before the dots are handed over.
                cb.onEndOfDownloadOfflineData(true);

                // Parsing offlineData start
                gOfflineDotIndex = 0;
                // gOfflineDotIndex starts from zero here. After the loop it is passed with
                // gOfflineDot to onFinishDownloadOfflineData.
                gOfflineDotCount = gOfflineDataCount;
                cb.onReceiveDotTest("Offline Data Count = " + gOfflineDataCount.ToString());
                // Each row j of gOfflineDataByte1 holds one OFFLINE_RECORD_LENGTH-byte record, and
                // the rows are copied and split in order.
                for (int j = 0; j < gOfflineDataCount; j++)
                {
                    for (int i = 0; i < OFFLINE_RECORD_LENGTH; i++)
                    {
                        tmpByte[i] = gOfflineDataByte1[j, i];
                    }

                    SplitOfflineData(tmpByte);
                }
                // Parsing offlineData finish.
                cb.onFinishDownloadOfflineData(gOfflineDot, gOfflineDotIndex);
            }
            else
            {
                cb.onEndOfDownloadOfflineData(false);
            }
        }

        private void PenToApp_EndOfTransferOfflineData_old(byte Status)
        {
            byte[] tmpByte = new byte[OFFLINE_RECORD_LENGTH];
            byte[] tmp2Byte = new byte[OFFLINE_RECORD_LENGTH];
            if (Status == 0)
            {
                cb.onEndOfDownloadOfflineData(true);

                gOfflineDotIndex = 0;
                gOfflineDotCount = gOfflineDataCount;

                for (int j = 0; j < gOfflineDataCount; j++)
                {
                    for (int i = 0; i < OFFLINE_RECORD_LENGTH; i++)
                    {
                        tmpByte[i] = gOfflineDataByte1[j, i];
                    }
                    // Record j is preprocessed only while gbOfflineFirstDown is set.
                    if (gbOfflineFirstDown)
                    {
                        PreprocessOfflineDots(j, tmpByte);
                    }
                    
					// When gbOAddPrePtBack is set, the previous record j-1 is delivered first, and
					// both that flag and gbPreODotInvalidate are cleared.
					if (gbOAddPrePtBack)
					{
						for (int i = 0; i < OFFLINE_RECORD_LENGTH; i++)
                        {
                            tmp2Byte[i] = gOfflineDataByte1[j - 1, i];
                        }
                        PenToApp_GetOfflineData(tmp2Byte);
						gbPreODotInvalidate = false;
						gbOAddPrePtBack = false;
					}
                    // The current record is delivered only when neither invalid flag is set.
                    // gbOFlyDotInvalidate is then cleared for the next record, while
                    // gbODotInvalidate is left as it is.
                    if (!gbODotInvalidate 
					&&
                    !gbOFlyDotInvalidate)
					{
					    PenToApp_GetOfflineData(tmpByte);

					}

                    gbOFlyDotInvalidate = false;
                }
                cb.onFinishDownloadOfflineData(gOfflineDot, gOfflineDotIndex);

            }
            else
            {
                cb.onEndOfDownloadOfflineData(false);
            }
        }

        public void ConfirmReceiveOfflineData(bool bSuccess)
        {
            AppToPen_ConfirmRecvOfflineData(bSuccess);
        }

        private bool AppToPen_ConfirmRecvOfflineData(bool bSuccess)
        {
            // Command 0xc6 confirms receipt, with data 0 for success and 1 for failure.
            if (bSuccess)
            {
                return AppToPen_Command(0xc6, 0);

            }
            else
            {
                return AppToPen_Command(0xc6, 1);
            }
        }

        private void PenToApp_ConfirmRecvOfflineData(byte Status)
        {
            if (Status == 0)
            {
                cb.onConfirmReceiveOfflineData(true);
            }
            else
            {
                cb.onConfirmReceiveOfflineData(false);
            }

        }

        public void RemoveOfflineData()
        {
            AppToPen_DeleteOfflineData();
        }

        private bool AppToPen_DeleteOfflineData()
        {
            return AppToPen_Command(0xc8, 0xff);
        }

        private void PenToApp_DeleteOfflineData(byte Status)
        {
            if (Status == 0)
            {
                cb.onRemoveOfflineData(true);
            }
            else
            {
                cb.onRemoveOfflineData(false);
            }
        }
        #endregion

        #region OIDŹûÀÚ Ÿò±â »ç¿ëÀ» ŻęÇŃ ÈŁĂâŽÜ
        public void ReadOIDType()
        {
            AppToPen_ReadOIDType();
        }

        private bool AppToPen_ReadOIDType()
        {
            return AppToPen_Command(0xe6, 0xff);
        }

        private void PenToApp_GetOIDType(byte bData)
        {

            cb.OnGetOIDType(bData);
        }

        public void SetOIDType(byte oType)
        {
            AppToPen_SetOIDType(oType);
        }

        private bool AppToPen_SetOIDType(byte oType)
        {
            // The type byte goes straight into the data byte of the one-byte command.
            return AppToPen_Command(0xe8, oType);
        }

        private void PenToApp_SetOIDType(byte bData)
        {
            bool type;
            // A zero status from the pen means the OID type was set.
            if (bData == 0)
            {
                type = true;
            }
            else
            {
                type = false;
            }
            cb.OnSetOIDType(type);
        }

        #endregion

        private double AngleToOffsetX(int CurAngle)
        {
            // The angle plus ANGLEOFFSET is wrapped below 360 degrees and converted to radians.
            // The pen length PENLEN_DISTANCE is projected onto X with cosine and scaled by
            // XDIST_PERUNIT. With ANGLEOFFSET 180 an angle of 0 gives cos 180° = -1, so the offset
            // is -PENLEN_DISTANCE / XDIST_PERUNIT.
            double AngleRad = (3.1415926535897932384626433832795 * ((CurAngle + ANGLEOFFSET) % 360)) / 180;
            double dist = PENLEN_DISTANCE * Math.Cos(AngleRad);
            dist /= XDIST_PERUNIT;
            return dist;
        }

        private double AngleToOffsetY(int CurAngle)
        {
            double AngleRad = (3.1415926535897932384626433832795 * ((CurAngle + ANGLEOFFSET) % 360)) / 180;
            // Y uses sine with the sign flipped, so an angle whose sine is positive moves the
            // point toward smaller Y.
            double dist = PENLEN_DISTANCE * Math.Sin(AngleRad) * (-1);
            dist /= YDIST_PERUNIT;
            return dist;
        }


        private void SplitData_new(byte[] lpData)
        {
            // bOK decides at the end whether a stroke record is sent. Only a pen-down packet or a
            // 0x6X-layout usual-data packet sets it.
            bool bOK = false; // have to add data.
            UInt16 angle = 0;
            UInt16 Fx = 0;
            UInt16 FMoveMax = 0;
            byte bColorIndex = 0;
            string strDotType = "";

            // Byte 0 selects the packet kind. 0xfe carries the anchor position (sub-type 1) or the
            // pen-down data (sub-type 2), 0xfc with sub-type 1 carries moves and pen ups, and
            // every other value is ignored.
            switch (lpData[0] & 0xff)
            {
                default:
                    break;

                case 0xfe:
                    switch (lpData[1] & 0xff)
                    {
                        default:
                            break;

                        case 1: // first data
                            bOK = false;
                            // Only the high nibble 0x60 layout is decoded. The 0x40, 0x80 and 0xA0
                            // branches leave the position alone and report nothing.
                            if ((lpData[2] & 0xf0) == Constants.Flag6X)
                            {
								// version 4.0 & wireless
                                gAbsX = ((lpData[4] & 0x3f) << 8) + (lpData[5] & 0xff);				
                                // Absolute X is 14 bits, the low 6 bits of byte 4 above byte 5.
                                // The fine X part gAbsfx is the top 7 bits of byte 6.
                                gAbsfx = (lpData[6] & 0xfe) >> 1;			
                                // Absolute Y is 14 bits, byte 8 above the top 6 bits of byte 9.
                                // Only the high 2 bits of the 7-bit fine Y come from byte 9, and
                                // the pen-down packet adds the low 5 bits. Byte 9 ending in binary
                                // 10 gives 64, and a pen-down byte 2 of 0x18 then adds 3, for 67.
                                gAbsY = ((lpData[8] & 0xff) << 6) + ((lpData[9] & 0xfc) >> 2);
                                gAbsfy =  (lpData[9] & 3) << 5;
                                
								// The move coordinates start at the anchor, so the pen-down packet
								// that follows reports this exact position. Nothing is sent for
								// this packet itself.
								gAbsXM = gAbsX;
								gAbsYM = gAbsY;
								
								bOK = false;
                            }
                            else if ((lpData[2] & 0xf0) == Constants.Flag4X)
                            {
								// version 3.0 & USB
                            }
                            else if ((lpData[2] & 0xf0) == Constants.Flag8X)
                            {
                                // version 3.0 & wireless
                            }
                            else if ((lpData[2] & 0xf0) == Constants.FlagAX)
                            {
								// version 4.0 & USB
                                
                            }
                            break;

                        case 2: // Pen down
							bOK = true;
							
							gAbsfy += (lpData[2] & 0xf8) >> 3;
							// Fx, later sent as the angle, is 9 bits: the low 3 bits of byte 2
							// above the top 6 bits of byte 3. FMoveMax, sent as pressure, is 10
							// bits: the low 2 bits of byte 3 above byte 4.
							Fx = (UInt16)(((lpData[2] & 7) << 6) + ((lpData[3] & 0xfc) >> 2));
							FMoveMax = (UInt16)(((lpData[3] & 3) << 8) + (lpData[4] & 0xff));
							bColorIndex = lpData[5];
							strDotType = "Pen Down";
							// Clearing the pen-up state lets the next zero-pressure packet be
							// reported as a pen up again.
							gbPenUpGot = false;
							gPenUpPtNo = 0;
                            
                            break;

                    }
                    break;

                case 0xfc: // Usual data
                    if ((lpData[1] & 0xff) == 1)
                    {
                        bOK = false;
                        if ((lpData[2] & 0xf0) == Constants.Flag6X)
                        {
                            bOK = true;
							
                            // Zero pressure marks a pen up. Only the first pen up after a pen down
                            // is reported, and repeats clear bOK until a pen-down packet resets
                            // gbPenUpGot. A pen-up record keeps the last position and fine parts
                            // but sends angle 0, since Fx is not read.
                            FMoveMax = (UInt16)(((lpData[7] & 3) << 8) + (lpData[8] & 0xff));
							if (FMoveMax == 0)
							{
								bColorIndex = lpData[9];
								strDotType = "Pen Up";
								if (!gbPenUpGot)
								{
									gbPenUpGot = true;
									gPenUpPtNo = 3;
								}
								else
									bOK = false;
							}
							else
							{
								// Bit 2 of byte 2 is the sign of the X delta, and its 8-bit size
								// comes from the low 2 bits of byte 2 and the top 6 bits of byte
								// 3. The delta is applied to the anchor gAbsX, not to the previous
								// move: byte 2 = 0x65 and byte 3 = 0x28 give gAbsX + 64 + 10 =
								// gAbsX + 74.
								if ((lpData[2] & 4) == 4)
								{
									gAbsXM = gAbsX + ((lpData[2] & 3) << 6) + ((lpData[3] & 0xfc) >> 2);
								}
								else if ((lpData[2] & 4) == 0)
								{
									gAbsXM = gAbsX - (((lpData[2] & 3) << 6) + ((lpData[3] & 0xfc) >> 2));
								}
								
								// The fine X part here is 7 bits: the low 2 bits of byte 3 above
								// the top 5 bits of byte 4.
								gAbsfx = ((lpData[3] & 3) << 5) + ((lpData[4] & 0xf8) >> 3);
								// Y uses the same layout one byte later. Bit 2 of byte 4 is the
								// sign, and the size comes from the low 2 bits of byte 4 and the
								// top 6 bits of byte 5, again relative to the anchor gAbsY.
								if ((lpData[4] & 4) == 4)
								{
									gAbsYM = gAbsY + ((lpData[4] & 3) << 6) + ((lpData[5] & 0xfc) >> 2);									
								}
								else if ((lpData[4] & 4) == 0)
								{
									gAbsYM = gAbsY - (((lpData[4] & 3) << 6) + ((lpData[5] & 0xfc) >> 2));				
								}
								gAbsfy = ((lpData[5] & 3) << 5) + ((lpData[6] & 0xf8) >> 3);
								
								// The angle is built from the low 3 bits of byte 6 and the top 6
								// bits of byte 7, so it spans 0 to 511.
								Fx = (UInt16)(((lpData[6] & 7) << 6) + ((lpData[7] & 0xfc) >> 2));
								
								bColorIndex = lpData[9];
								
								if (FMoveMax == 0)
								{								
									if (!gbPenUpGot)
									{
										gbPenUpGot = true;							
										gPenUpPtNo = 3;									
									}
									else
									{
										bOK = false;
										break;
									}
									strDotType = "Pen Up";
								}
								else
								{                                  
									strDotType = "Pen Move";
								}
							}
							
                        }
                        else if ((lpData[2] & 0xf0) == Constants.Flag4X)
                        {
							// Version 3.0 dot usb
							
                        }
                        else if ((lpData[2] & 0xf0) == Constants.Flag8X)
                        {
							// Version 3.0 dot wireless
							
                        }
                        else if ((lpData[2] & 0xf0) == Constants.FlagAX)
                        {
							// Version 4.0 dot usb
			
                        }
                        
                    }
                    break;

            }

            // Only packets that set bOK produce a stroke record and the diagnostic messages.
            if (bOK)
            {
                // CoordOffsetX, CoordOffsetY start
                int groupX = gAbsXM / 221;
                // The position is cut into cells 221 units wide and 217 high, numbered row by row
                // with 74 cells per row. The cell number becomes the page bytes and the remainders
                // become the offsets. For gAbsXM 500 and gAbsYM 450: groupX 2, groupY 2, number
                // 150 (high 0, low 150), offsetX 58, offsetY 16.
                int groupY = gAbsYM / 217;
                int number = groupY * 74 + groupX;

                // The cell number is stored high byte first, while pressure and angle below are
                // stored low byte first.
                byte highNum = (byte)(number / 256);
                byte lowNum = (byte)(number % 256);

                // For non-negative positions the remainders stay below 221 and 217, so they fit in
                // a byte.
                byte offsetX = (byte)(gAbsXM % 221);
                byte offsetY = (byte)(gAbsYM % 217);
                // CoordOffsetX, CoordOffsetY finish

                angle = Fx;

                // Realtime Dot Data
                g_CompressData[0] = bColorIndex; // PenId
                g_CompressData[1] = highNum;   // PageXH
                g_CompressData[2] = lowNum;   // PageXL
                g_CompressData[3] = offsetX; // OffsetX
                g_CompressData[4] = (byte)gAbsfx;   // OffsetFX
                g_CompressData[5] = offsetY; // OffsetY
                g_CompressData[6] = (byte)gAbsfy;   // OffsetFY
                // Pressure 700 is stored as 188 then 2.
                g_CompressData[7] = (byte)(FMoveMax % 256); // Pressure 
                g_CompressData[8] = (byte)(FMoveMax / 256); // Pressure
                // Tilt, obliquity, rotation, tip id and pen type are not decoded from these
                // packets and are sent as zero.
                g_CompressData[9] = 0; // Tilt_X
                g_CompressData[10] = 0; // Tilt_Y
                g_CompressData[11] = 0; // Obliquity
                g_CompressData[12] = 0; // Rotation
                g_CompressData[13] = 0; // PenTipID
                g_CompressData[14] = 0; // TpenType
                // The angle also goes low byte first: 300 gives 44 then 1.
                g_CompressData[15] = (byte)(Fx % 256); // Angle
                g_CompressData[16] = (byte)(Fx / 256);    // Angle
                // g_CompressData is shared and overwritten by the next packet, so the stroke
                // handler sees the record as it stands at this call.
                PenToApp_GetStrokeData(g_CompressData);

                // The test callback reports the dot type and the in-cell offsets, not the absolute
                // position.
                cb.onReceiveDotTest("DotType=" + strDotType);
                cb.onReceiveDotTest("X1=" + offsetX.ToString());
                cb.onReceiveDotTest("Y1=" + offsetY.ToString());
                cb.onReceiveDotTest("FX1=" + gAbsfx.ToString());
                cb.onReceiveDotTest("FY1=" + gAbsfy.ToString());
                cb.onReceiveDotTest("Angle=" + angle.ToString());
				
            }
        }
    }
}
