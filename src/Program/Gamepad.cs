using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace EC1ToBVETS
{
    /// <summary>
    /// Thin wrapper over the winmm joystick calls. Each native call works on a copy of the struct
    /// in CoTaskMem memory, and that memory is freed before the method returns.
    /// </summary>
    class Gamepad
    {
        protected IntPtr ptr;

        public JOYINFOEX JoyInfoEx;

        #region Various constants as per C++ header file

        #region Device Caps
        /// <summary>
        /// Each JOY_BUTTONn is bit n-1 of dwButtons; for example, button 10 is 0x200. The CHG flags
        /// reuse the values of buttons 9 to 12, so they must not be tested against dwButtons.
        /// </summary>
        public const uint JOY_BUTTON1 = 0x0001;
        public const uint JOY_BUTTON2 = 0x0002;
        public const uint JOY_BUTTON3 = 0x0004;
        public const uint JOY_BUTTON4 = 0x0008;
        public const uint JOY_BUTTON1CHG = 0x0100;
        public const uint JOY_BUTTON2CHG = 0x0200;
        public const uint JOY_BUTTON3CHG = 0x0400;
        public const uint JOY_BUTTON4CHG = 0x0800;
        public const uint JOY_BUTTON5 = 0x00000010;
        public const uint JOY_BUTTON6 = 0x00000020;
        public const uint JOY_BUTTON7 = 0x00000040;
        public const uint JOY_BUTTON8 = 0x00000080;
        public const uint JOY_BUTTON9 = 0x00000100;
        public const uint JOY_BUTTON10 = 0x00000200;
        public const uint JOY_BUTTON11 = 0x00000400;
        public const uint JOY_BUTTON12 = 0x00000800;
        public const uint JOY_BUTTON13 = 0x00001000;
        public const uint JOY_BUTTON14 = 0x00002000;
        public const uint JOY_BUTTON15 = 0x00004000;
        public const uint JOY_BUTTON16 = 0x00008000;
        public const uint JOY_BUTTON17 = 0x00010000;
        public const uint JOY_BUTTON18 = 0x00020000;
        public const uint JOY_BUTTON19 = 0x00040000;
        public const uint JOY_BUTTON20 = 0x00080000;
        public const uint JOY_BUTTON21 = 0x00100000;
        public const uint JOY_BUTTON22 = 0x00200000;
        public const uint JOY_BUTTON23 = 0x00400000;
        public const uint JOY_BUTTON24 = 0x00800000;
        public const uint JOY_BUTTON25 = 0x01000000;
        public const uint JOY_BUTTON26 = 0x02000000;
        public const uint JOY_BUTTON27 = 0x04000000;
        public const uint JOY_BUTTON28 = 0x08000000;
        public const uint JOY_BUTTON29 = 0x10000000;
        public const uint JOY_BUTTON30 = 0x20000000;
        public const uint JOY_BUTTON31 = 0x40000000;
        public const uint JOY_BUTTON32 = 0x80000000;

        /// <summary>
        /// POV directions are in hundredths of a degree, so 9000 is 90.00 degrees; 0xFFFF (65535)
        /// means centred.
        /// </summary>
        public const uint JOY_POVCENTERED = 0xFFFF;
        public const uint JOY_POVFORWARD = 0;
        public const uint JOY_POVRIGHT = 9000;
        public const uint JOY_POVBACKWARD = 18000;
        public const uint JOY_POVLEFT = 27000;

        public const uint JOY_RETURNX = 0x00000001;
        public const uint JOY_RETURNY = 0x00000002;
        public const uint JOY_RETURNZ = 0x00000004;
        public const uint JOY_RETURNR = 0x00000008;
        public const uint JOY_RETURNU = 0x00000010;	/* axis 5 */
        public const uint JOY_RETURNV = 0x00000020; /* axis 6 */
        public const uint JOY_RETURNPOV = 0x00000040;
        public const uint JOY_RETURNBUTTONS = 0x00000080;
        public const uint JOY_RETURNRAWDATA = 0x00000100;
        /* constants that are related to POV hat joysticks */
        public const uint JOY_RETURNPOVCTS = 0x00000200;
        public const uint JOY_RETURNCENTERED = 0x00000400;
        public const uint JOY_USEDEADZONE = 0x00000800;
        /// <summary>
        /// Combines the eight flags 0x01 to 0x80 into 0xFF: all six axes, the POV and the buttons,
        /// but not raw data.
        /// </summary>
        public const uint JOY_RETURNALL = (
            JOY_RETURNX |
            JOY_RETURNY |
            JOY_RETURNZ |
            JOY_RETURNR |
            JOY_RETURNU |
            JOY_RETURNV |
            JOY_RETURNPOV |
            JOY_RETURNBUTTONS
        );
        public const uint JOY_CAL_READALWAYS = 0x00010000;
        public const uint JOY_CAL_READXYONLY = 0x00020000;
        public const uint JOY_CAL_READ3 = 0x00040000;
        public const uint JOY_CAL_READ4 = 0x00080000;
        public const uint JOY_CAL_READXONLY = 0x00100000;
        public const uint JOY_CAL_READYONLY = 0x00200000;
        public const uint JOY_CAL_READ5 = 0x00400000;
        public const uint JOY_CAL_READ6 = 0x00800000;
        public const uint JOY_CAL_READZONLY = 0x01000000;
        public const uint JOY_CAL_READRONLY = 0x02000000;
        public const uint JOY_CAL_READUONLY = 0x04000000;
        public const uint JOY_CAL_READVONLY = 0x08000000;
        #endregion

        #region Joystick IDs for use with 'joyGetPosEx'
        public const uint JOYSTICKID1 = 0;
        public const uint JOYSTICKID2 = 1;
        #endregion

        #region Caps
        public const uint JOYCAPS_HASZ = 0x1;
        public const uint JOYCAPS_HASR = 0x2;
        public const uint JOYCAPS_HASU = 0x4;
        public const uint JOYCAPS_HASV = 0x8;
        public const uint JOYCAPS_HASPOV = 0x10;
        public const uint JOYCAPS_POV4DIR = 0x20;
        public const uint JOYCAPS_POVCTS = 0x40;
        #endregion
        #endregion

        #region joy*Ex enums
        public enum JOYERR : int
        {
            /// <summary>
            /// JOYERR_BASE is 160, so PARMS, NOCANDO and UNPLUGGED are 160+5, 160+6 and 160+7.
            /// </summary>
            NOERROR = (0),      /* no error */
            PARMS = (165),      /* bad parameters */
            NOCANDO = (166),    /* request not completed */
            UNPLUGGED = (167),  /* joystick is unplugged */
        }
        #endregion

        #region Structs as per C++ header file

        #region JOYINFOEX
        /// <summary>
        /// Field order and the all-uint layout must match the native JOYINFOEX: 13 fields of 4
        /// bytes make 52 bytes, the size GetPosEx writes into dwSize.
        /// </summary>
        public struct JOYINFOEX
        {
            public uint dwSize;         // size of structure 
            public uint dwFlags;        // flags to indicate what to return 
            public uint dwXpos;         // x position 
            public uint dwYpos;         // y position 
            public uint dwZpos;         // z position 
            public uint dwRpos;         // rudder/4th axis position 
            public uint dwUpos;         // 5th axis position 
            public uint dwVpos;         // 6th axis position 
            public uint dwButtons;      // button states 
            public uint dwButtonNumber; // current button number pressed 
            public uint dwPOV;          // point of view state 
            public uint dwReserved1;    // reserved for communication between winmm driver 
            public uint dwReserved2;    // reserved for future expansion 
        }
        #endregion
        #region JOYCAPS
        /// <summary>
        /// With CharSet.Unicode the strings are WCHAR arrays, matching the Unicode entry point that
        /// the Unicode DllImport binds to. The SizeConst values 32, 32 and 260 must equal the
        /// native array lengths, or every later field shifts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct JOYCAPS
        {
            public ushort wMid;
            public ushort wPid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public uint wXmin;
            public uint wXmax;
            public uint wYmin;
            public uint wYmax;
            public uint wZmin;
            public uint wZmax;
            public uint wNumButtons;
            public uint wPeriodMin;
            public uint wPeriodMax;
            public uint wRmin;
            public uint wRmax;
            public uint wUmin;
            public uint wUmax;
            public uint wVmin;
            public uint wVmax;
            public uint wCaps;
            public uint wMaxAxes;
            public uint wNumAxes;
            public uint wMaxButtons;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szRegKey;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szOEMVxD;
        }
        #endregion
        #endregion

        #region Various errors as per C++ header file
        private enum MMRESULT : uint
        {
            JOYERR_NOERROR = (0),           /* no error */
            MMSYSERR_NOERROR = 0,           /* no error */
            MMSYSERR_ERROR = (1),           /* unspecified error */
            MMSYSERR_BADDEVICEID = (2),     /* device ID out of range */
            MMSYSERR_NOTENABLED = (3),      /* driver failed enable */
            MMSYSERR_ALLOCATED = (4),       /* device already allocated */
            MMSYSERR_INVALHANDLE = (5),     /* device handle is invalid */
            MMSYSERR_NODRIVER = (6),        /* no device driver present */
            MMSYSERR_NOMEM = (7),           /* memory allocation error */
            MMSYSERR_NOTSUPPORTED = (8),    /* function isn't supported */
            MMSYSERR_BADERRNUM = (9),       /* error value out of range */
            MMSYSERR_INVALFLAG = (10),      /* invalid flag passed */
            MMSYSERR_INVALPARAM = (11),     /* invalid parameter passed */
            MMSYSERR_HANDLEBUSY = (12),     /* handle being used */
            /* simultaneously on another */
            /* thread (eg callback) */
            MMSYSERR_INVALIDALIAS = (13),   /* specified alias not found */
            MMSYSERR_BADDB = (14),          /* bad registry database */
            MMSYSERR_KEYNOTFOUND = (15),    /* registry key not found */
            MMSYSERR_READERROR = (16),      /* registry read error */
            MMSYSERR_WRITEERROR = (17),     /* registry write error */
            MMSYSERR_DELETEERROR = (18),    /* registry delete error */
            MMSYSERR_VALNOTFOUND = (19),    /* registry value not found */
            MMSYSERR_NODRIVERCB = (20),     /* driver does not call DriverCallback */
            /* WAVE error codes */
            WAVERR_BADFORMAT = (32),        /* unsupported wave format */
            WAVERR_STILLPLAYING = (33),     /* still something playing */
            WAVERR_UNPREPARED = (34),       /* header not prepared */
        }
        #endregion

        #region Function declarations
        [DllImport("winmm.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        protected static extern uint joyGetNumDevs();

        /// <summary>
        /// The struct is passed as a raw pointer, so callers marshal it by hand and must set dwSize
        /// and dwFlags first.
        /// </summary>
        [DllImport("winmm.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        protected static extern JOYERR joyGetPosEx(uint uJoyID, IntPtr pji);

        [DllImport("winmm.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        protected static extern JOYERR joyGetDevCaps(uint uJoyID, IntPtr pjc, uint cbjc);
        #endregion

        /// <summary>
        /// Gets positioning and button information for a joystick.
        /// </summary>
        /// <param name="joyId">
        /// Joystick id to get status of.
        /// </param>
        /// <param name="joyInfo">
        /// Receives the joystick information.
        /// </param>
        /// <returns>
        /// If the joystick is plugged in, the return value is zero.
        /// If the joystick is not plugged in, the return value is JOYERR_UNPLUGGED.
        /// </returns>
        /// <remarks>
        /// Return values may have the following values
        /// public const uint JOYERR_NOERROR	= (0);                  // no error 
        /// public const uint JOYERR_PARMS		= (JOYERR_BASE+5);      // bad parameters 
        /// public const uint JOYERR_NOCANDO	= (JOYERR_BASE+6);	    // request not completed 
        /// public const uint JOYERR_UNPLUGGED	= (JOYERR_BASE+7);	    // joystick is unplugged 
        /// 
        /// </remarks>
        public JOYERR GetPosEx(uint joyId, out JOYINFOEX joyInfo)
        {
            joyInfo = new JOYINFOEX();
            // joyGetPosEx needs dwSize and dwFlags set before the call; dwFlags selects which
            // fields it fills.
            joyInfo.dwSize = (uint)Marshal.SizeOf(typeof(JOYINFOEX));
            joyInfo.dwFlags = JOY_RETURNALL;

            // Convert struct to pointer
            IntPtr joyInfoPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(JOYINFOEX)));
            // false because the freshly allocated block holds no earlier structure to release.
            Marshal.StructureToPtr(joyInfo, joyInfoPointer, false);

            JOYERR nRetVal = joyGetPosEx(joyId, joyInfoPointer);

            // Convert unmanaged memory to managed struct
            joyInfo = (JOYINFOEX)Marshal.PtrToStructure(joyInfoPointer, typeof(JOYINFOEX));
            // The struct is read back whatever the result, so after an error joyInfo holds
            // whatever the native call left in the buffer.
            Marshal.FreeCoTaskMem(joyInfoPointer);

            return (nRetVal);
        }

        /// <summary>
        /// Gets detailed information about a joystick's capabilities.
        /// </summary>
        /// <param name="joyId">
        /// Joystick identifier, can be zero to indicate first joystick or one to indicate second.
        /// </param>
        /// <param name="joyCaps">
        /// Receives the joystick capabilities.
        /// </param>
        /// <returns>
        /// If the method succeeds, the return value is zero.
        /// If the method fails, the return value is an error code.
        /// </returns>
        /// <remarks>
        /// Return values may have the following values
        /// public const uint JOYERR_NOERROR	        = (0);		            /* no error */
        /// public const uint JOYERR_PARMS		    = (JOYERR_BASE+5);      /* bad parameters */
        /// public const uint JOYERR_NOCANDO	    = (JOYERR_BASE+6);	    /* request not completed */
        /// public const uint JOYERR_UNPLUGGED	    = (JOYERR_BASE+7);	    /* joystick is unplugged */
        /// 
        /// </remarks>
        public JOYERR GetDevCaps(uint joyId, out JOYCAPS joyCaps)
        {
            joyCaps = new JOYCAPS();
            // Convert struct to pointer
            IntPtr joyCapsPointer = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(JOYCAPS)));
            // ByValTStr strings are stored inline, so the whole struct lives in this one block and
            // the single FreeCoTaskMem below releases it.
            Marshal.StructureToPtr(joyCaps, joyCapsPointer, false);

            // The size passed tells the native call how much it may write, so it must be the
            // marshalled size, not a managed one.
            JOYERR nRetVal = joyGetDevCaps(joyId, joyCapsPointer, (uint)Marshal.SizeOf(typeof(JOYCAPS)));

            // Convert structure back again
            joyCaps = (JOYCAPS)Marshal.PtrToStructure(joyCapsPointer, typeof(JOYCAPS));
            Marshal.FreeCoTaskMem(joyCapsPointer);

            return (nRetVal);
        }

        /// <summary>
        /// Retrieve the number of joysticks that are supported by the system.
        /// </summary>
        /// <returns>
        /// Array of joystick ID's
        /// </returns>
        public uint[] GetJoypads()
        {
            var supported = new List<uint>();

            // joyGetNumDevs gives the number of ids the driver supports, not how many devices are
            // attached. Each id is therefore probed, and ids with no device fail and are skipped.
            uint numDevices = joyGetNumDevs();
            for (uint i = 0; i < numDevices; i++)
            {
                JOYCAPS joyCaps;
                JOYERR joyErr = GetDevCaps(i, out joyCaps);
                if (joyErr == JOYERR.NOERROR)
                {
                    Console.WriteLine(string.Format("{0}: {1} {2} {3}", i, joyCaps.szPname, joyCaps.szRegKey, joyCaps.szOEMVxD));
                    // A device is accepted only by this manufacturer and product id pair; its name
                    // is not checked.
                    if ((joyCaps.wMid == 0x2E8A) && (joyCaps.wPid == 0x106D))
                    {
                        supported.Add(i);
                    }
                }
            }

            // The array is empty when nothing matches, which leaves EC1 in its not-found state.
            return supported.ToArray();
        }
    }
}
