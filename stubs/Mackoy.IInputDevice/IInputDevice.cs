// BVE Trainsim の入力デバイスプラグインインターフェース (Mackoy.IInputDevice.dll) の代役。
// シミュレーターに同梱されるアセンブリはここでは手に入らないため、プラグインが使うメンバーだけを持つ。
using System;
using System.Windows.Forms;

namespace Mackoy.Bvets
{
    /** 入力イベントのハンドラ
     * 
     */
    public delegate void InputEventHandler(object sender, InputEventArgs e);

    /** 入力イベントの引数
     * 
     */
    public class InputEventArgs
    {
        /** コンストラクタ
         * 
         */
        public InputEventArgs(int axis, int value)
        {
            this.Axis = axis;
            this.Value = value;
        }

        /** 軸 (レバーの種類)
         * 
         */
        public int Axis { get; }

        /** 値 (レバーの位置)
         * 
         */
        public int Value { get; }
    }

    /** 入力デバイスプラグイン
     * 
     */
    public interface IInputDevice : IDisposable
    {
        event InputEventHandler LeverMoved;
        event InputEventHandler KeyDown;
        event InputEventHandler KeyUp;

        /** 環境設定画面を表示する
         * 
         */
        void Configure(IWin32Window owner);

        /** 起動時にキーを読み込む
         * 
         */
        void Load(string settingsPath);

        /** ブレーキやノッチの振り幅を変更する
         * 
         */
        void SetAxisRanges(int[][] ranges);

        /** 定期更新処理
         * 
         */
        void Tick();
    }
}
