/*
 * Checks whether a smart card is usable by listing the card readers and connecting in shared mode
 * to the first one with T0 or T1. Returns true on success, and false on any exception, including
 * when no reader is found.
 */
using System;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Security.Authentication;
using Microsoft.Win32;
using System.Windows.Forms;
using GemCard;
using System.Security.Principal;
using System.Security.Permissions;

namespace EvdaRex.Classes
{
    public class SmartCardUtils
    {
        public static bool ValidateSmartCardReady()
        {
            try
            {

                CardNative native = new CardNative();
				

				string[] _readers = native.ListReaders();
                native.Connect(_readers[0], SHARE.Shared, PROTOCOL.T0orT1);
                return true;

            }
            catch (Exception ex)
            {
                return false;
            }

        }
    }


}
