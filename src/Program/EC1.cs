/*
 * Finds the controller among the system's joysticks when constructed, then stores one raw joystick
 * reading each time update is called and decodes that reading on request into a reverser position
 * and a combined power/brake notch. When no matching device is found, gamepadId keeps the sentinel
 * value and every query returns a neutral default instead of touching the device. Callers must
 * call update before getReverser or getNotch, because both getters read only the stored joyInfo
 * snapshot.
 */
using Mackoy.Bvets;
using System.Windows.Forms;

namespace EC1ToBVETS
{
    // EC-1から値を受け取るプログラム
    class EC1
    {
        private Gamepad gamepad;
        /// <summary>
        /// Stays all zero until the first update, so if a device is present and getReverser is
        /// called before any update, it sees dwYpos 0 and reports Forward.
        /// </summary>
        private Gamepad.JOYINFOEX joyInfo;
        private uint gamepadId = NoEC1;
        /// <summary>
        /// Sentinel meaning no device; isEnable, update and both getters compare gamepadId against
        /// it.
        /// </summary>
        private const uint NoEC1 = 99;

        /** ハンドルの位置
         * 
         *  EB B8 B7 B6 B5 B4 B3 B2 B1  N P1 P2 P3 P4 P5
         */
        public enum Notch : int
        {
            /// <summary>
            /// Unknown shares the value 0 with Off, so after a cast to int an unmatched button
            /// pattern and the neutral position give the same number.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Brake notches are negative and power notches positive, so one int covers the whole
            /// single-handle travel from -9 (EB) to 5 (P5).
            /// </summary>
            EB = -9,
            B8 = -8,
            B7 = -7,
            B6 = -6,
            B5 = -5,
            B4 = -4,
            B3 = -3,
            B2 = -2,
            B1 = -1,
            Off = 0,
            P1 = 1,
            P2 = 2,
            P3 = 3,
            P4 = 4,
            P5 = 5
        }

        /** レバーサーの位置
         * 
         *  Back  Neutral  Forward
         */
        public enum Reverser : int
        {
            Forward = 1,
            Off = 0,
            Back = -1
        }

        /** コンストラクタ
         * 
         */
        public EC1()
        {
            // ゲームパッドを初期化
            this.gamepad = new Gamepad();

            // ゲームパッドを順に確認し、EC-1がどれが確認する
            foreach (uint id in this.gamepad.GetJoypads())
            {
                Gamepad.JOYCAPS joyCaps;
                Gamepad.JOYERR joyErr = gamepad.GetDevCaps(id, out joyCaps);

                // GetJoypads returns only ids whose capability query already succeeded and whose
                // vendor and product ids match. Each success here overwrites the previous id, so
                // with several matching devices the last id in the list is kept.
                if (joyErr == Gamepad.JOYERR.NOERROR)
                {
                    this.gamepadId = id;
                }
            }
        }

        /** EC-1が接続されているか
         * 
         */
        public bool isEnable()
        {
            return !(this.gamepadId == NoEC1);
        }

        /** EC-1の値を更新
         * 
         */
        public void update()
        {
            if(this.gamepad != null && this.gamepadId != NoEC1)
            {
                // The return code is ignored, and joyInfo is replaced by whatever GetPosEx copied
                // back. The getters then decode that reading.
                this.gamepad.GetPosEx(this.gamepadId, out this.joyInfo);
            }
        }

        /** レバーサーの位置を戻す
         * 
         */
        public Reverser getReverser()
        {
            if(this.gamepad == null || this.gamepadId == NoEC1)
            {
                return Reverser.Off;
            }

            // Forward (Pov SwitchがForward)
            if(this.joyInfo.dwYpos == 0)
            {
                return Reverser.Forward;
            }
            // Neutral (Pov SwitchがNeutral)
            else if(this.joyInfo.dwYpos == 32767)
            {
                return Reverser.Off;
            }
            // Back (Pov SwitchがBack)
            else
            {
                // Any Y value other than exactly 0 or 32767 ends up here, so intermediate readings
                // count as Back.
                return Reverser.Back;
            }
        }

        /** ハンドルの位置を返す
         * 
         */
        public Notch getNotch()
        {
            if(this.gamepad == null || this.gamepadId == NoEC1)
            {
                return Notch.Unknown;
            }

            // PowerのEB
            if(this.joyInfo.dwButtons == 0b00000010_00000000)
            {
                // This check and each later one compare the whole button word for equality. A
                // reading with any extra bit set, for example 0x201 instead of 0x200, matches none
                // of them and ends as Unknown.
                return Notch.EB;
            }

            // PowerのB8
            if(this.joyInfo.dwButtons == 0b00000001_00000000)
            {
                return Notch.B8;
            }

            // PowerのB7
            if(this.joyInfo.dwButtons == 0b00000011_00000000)
            {
                return Notch.B7;
            }

            // PowerのB6
            if(this.joyInfo.dwButtons == 0b00000000_10000000)
            {
                return Notch.B6;
            }

            // PowerのB5
            if(this.joyInfo.dwButtons == 0b00000010_10000000)
            {
                return Notch.B5;
            }

            // PowerのB4
            if(this.joyInfo.dwButtons == 0b00000001_10000000)
            {
                return Notch.B4;
            }

            // PowerのB3
            if(this.joyInfo.dwButtons == 0b00000011_10000000)
            {
                return Notch.B3;
            }

            // PowerのB2
            if(this.joyInfo.dwButtons == 0b00000000_01000000)
            {
                return Notch.B2;
            }

            // PowerのB1
            if(this.joyInfo.dwButtons == 0b00000010_01000000)
            {
                return Notch.B1;
            }

            // ここまではブレーキに関する動き

            // PowerのP1
            if(this.joyInfo.dwButtons == 0b00000011_01000000)
            {
                return Notch.P1;
            }

            // PowerのP2
            if(this.joyInfo.dwButtons == 0b00000000_11000000)
            {
                return Notch.P2;
            }

            // PowerのP3
            if(this.joyInfo.dwButtons == 0b00000010_11000000)
            {
                return Notch.P3;
            }

            // PowerのP4
            if(this.joyInfo.dwButtons == 0b00000001_11000000)
            {
                return Notch.P4;
            }

            // PowerのP5
            if(this.joyInfo.dwButtons == 0b00000011_11000000)
            {
                // Of the sixteen combinations of bits 0x40, 0x80, 0x100 and 0x200, only 0 and
                // 0x140 are left unmatched. Those two, like any pattern with other bits set, fall
                // through to Unknown.
                return Notch.P5;
            }

            // 不明
            return Notch.Unknown;
        }
    }
}
