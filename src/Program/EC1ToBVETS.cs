/*
 * Adapts the controller to the simulator's IInputDevice interface by polling it on every Tick.
 * LeverMoved is raised only when the decoded handle or reverser position differs from the one seen
 * on the previous tick. Device discovery runs when the ec1 field is initialized, before Load, and
 * Load only reports a missing device.
 */
using Mackoy.Bvets;
using System.Windows.Forms;

namespace EC1ToBVETS
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class EC1ToBVETS : IInputDevice
    {
        // EC-1の値を取得するためのクラス
        EC1 ec1 = new EC1();

        // イベント
        public event InputEventHandler LeverMoved;
        public event InputEventHandler KeyDown;
        public event InputEventHandler KeyUp;

        /// <summary>
        /// Members take the values Reverser 0, Power 1, Brake 2 and OneHandle 3. Tick passes a
        /// member's int value as the first InputEventArgs argument.
        /// </summary>
        private enum Command
        {
            Reverser,
            Power,
            Brake,
            OneHandle
        }

        private enum ReverserCommand
        {
            Forward = 1,
            Off = 0,
            Back = -1
        }

        /// <summary>
        /// Both start at the default 0 (Notch.Off, which equals Unknown, and Reverser.Off), so a
        /// first reading in neutral raises no event.
        /// </summary>
        private EC1.Notch prevNotch;
        private EC1.Reverser prevReverser;

        /** コンストラクタ
         * 
         */
        public EC1ToBVETS()
        {
        }

        /** 環境設定画面を表示する
         * 
         */
        public void Configure(IWin32Window owner)
        {
            MessageBox.Show("EC-1ToBVETS ver 0.1a\n galvetra.example", "EC-1ToBVETS");
        }

        /** デストラクタ
         * 
         */
        public void Dispose()
        {
        }

        /** 起動時にキーを読み込む
         * 
         */
        public void Load(string settingsPath)
        {
            // EC-1が接続されていない場合はエラーを表示する
            if(this.ec1 == null || !this.ec1.isEnable())
            {
                MessageBox.Show("EC-1が接続されていません。", "EC-1ToBVETS", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /** ブレーキやノッチの振り幅を変更する
         * 
         */
        public void SetAxisRanges(int[][] ranges)
        {
            // 何もしない。
        }

        /** 定期更新処理
         * 
         */
        public void Tick()
        {
            // EC-1から値を取得する
            this.ec1.update();

            EC1.Notch notch = this.ec1.getNotch();
            EC1.Reverser reverser = this.ec1.getReverser();

            if(notch != this.prevNotch)
            {
                // For example, moving the handle to B3 raises InputEventArgs(3, -3).
                this.LeverMoved?.Invoke(this, new InputEventArgs((int)Command.OneHandle, (int)notch));
                this.prevNotch = notch;
            }

            if(reverser != this.prevReverser)
            {
                // For example, moving the reverser to Forward raises InputEventArgs(0, 1).
                this.LeverMoved?.Invoke(this, new InputEventArgs((int)Command.Reverser, (int)reverser));
                this.prevReverser = reverser;
            }
        }
    }
}
