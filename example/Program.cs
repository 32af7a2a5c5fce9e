// シミュレーター (BVE Trainsim) の代わりにプラグインを読み込んで動かす例。
// シミュレーターがすることだけをする: DLL を読み込み、Load のあと Tick を繰り返し、LeverMoved を表示する。
using Mackoy.Bvets;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace EC1ToBVETS.Example
{
    class Program
    {
        /** プラグインを読み込んで動かす
         * 
         *  引数 configure のときは環境設定画面だけを表示する
         */
        static void Main(string[] args)
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;

            // シミュレーターと同じく、DLL の中の IInputDevice を実装する公開クラスを作る
            Assembly plugin = Assembly.LoadFrom(Path.Combine(directory, "EC1ToBVETS.dll"));
            // First throws if no exported type implements IInputDevice, and CreateInstance needs a
            // public parameterless constructor, so the plugin class must provide both for this to
            // start.
            Type type = plugin.GetExportedTypes().First(t => typeof(IInputDevice).IsAssignableFrom(t));
            IInputDevice device = (IInputDevice)Activator.CreateInstance(type);
            // The handler is attached before Configure and Load, so any LeverMoved raised while
            // loading is printed as well.
            device.LeverMoved += (sender, e) => Console.WriteLine("LeverMoved {0} {1}", e.Axis, e.Value);

            if (args.Length > 0 && args[0] == "configure")
            {
                // With a null owner the settings window has no parent window; the program then
                // returns without calling Load, Tick or Dispose.
                device.Configure(null);
                return;
            }

            device.Load(Path.Combine(directory, "EC1ToBVETS.xml"));

            // Enter が押されるか標準入力が終わるまで、約 50 ms ごとに Tick する
            bool running = true;
            // ReadLine returns when Enter is pressed or input ends, and either way clears running.
            // Being a background thread, it does not keep the process alive after Main returns.
            new Thread(() => { Console.ReadLine(); running = false; }) { IsBackground = true }.Start();
            while (running)
            {
                device.Tick();
                Thread.Sleep(50);
            }

            // The plugin is released only after the loop has stopped, once no more Tick calls will
            // follow.
            device.Dispose();
        }
    }
}
