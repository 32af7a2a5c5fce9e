/*
 * Drives the EC1ToBVETS plugin as the simulator would, feeding it a device state through a
 * temporary file whose path is put in the EC1_STATE variable. Each test writes "first second"
 * number text to that file, calls Tick, and compares the LeverMoved events recorded as
 * "axis,value" strings. xUnit makes a new instance for each test, so each gets its own file and
 * event list, and Dispose clears the variable and deletes the file afterwards.
 */
using Mackoy.Bvets;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace EC1ToBVETS.Tests
{
    /** シミュレーターと同じようにプラグインを動かすテスト
     * 
     *  EC1_STATE は全テストで共有するので、並列には走らせない (1 クラスにまとめる)
     */
    public class EC1ToBVETSTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the file empty, so the path exists even before any state is
        /// written.
        /// </summary>
        private readonly string statePath = Path.GetTempFileName();
        private readonly List<string> events = new List<string>();

        /** EC-1 の状態を書き、EC1_STATE をそのファイルに向ける
         * 
         */
        private void SetState(string state)
        {
            File.WriteAllText(this.statePath, state);
            // Tick below only rewrites the file, so a test must call SetState first for the plugin
            // to find it.
            Environment.SetEnvironmentVariable("EC1_STATE", this.statePath);
        }

        /** プラグインを作り、LeverMoved を記録する
         * 
         */
        private IInputDevice CreateDevice()
        {
            IInputDevice device = new EC1ToBVETS();
            device.LeverMoved += (sender, e) => this.events.Add(e.Axis + "," + e.Value);
            return device;
        }

        /** Tick して、その間に起きた LeverMoved を返す
         * 
         */
        private string[] Tick(IInputDevice device, string state)
        {
            File.WriteAllText(this.statePath, state);
            // Cleared first so the returned array holds only the events of this one Tick.
            this.events.Clear();
            device.Tick();
            return this.events.ToArray();
        }

        /** EC1_STATE を戻し、状態ファイルを消す
         * 
         */
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EC1_STATE", null);
            File.Delete(this.statePath);
        }

        [Fact]
        public void LoadFindsTheEC1AndTickRaisesLeverMovedOnlyWhenAValueChanges()
        {
            this.SetState("512 0");
            IInputDevice device = this.CreateDevice();
            device.Load("settings.xml");

            // The first Tick reports both axes even though the state has not changed since Load:
            // 512 is 0x200, which gives notch -9 on axis 3, and 0 gives 1 on axis 0. Then 960
            // (0x3C0) gives 5 and 65535 gives -1, and repeating that state raises nothing.
            Assert.Equal(new[] { "3,-9", "0,1" }, this.Tick(device, "512 0"));
            Assert.Equal(new[] { "3,5", "0,-1" }, this.Tick(device, "960 65535"));
            Assert.Empty(this.Tick(device, "960 65535"));
        }

        [Fact]
        public void NotchTableGivesEachNotchAndZeroOutsideIt()
        {
            int[,] table =
            {
                { 0x200, -9 }, { 0x100, -8 }, { 0x300, -7 }, { 0x080, -6 }, { 0x280, -5 },
                { 0x180, -4 }, { 0x380, -3 }, { 0x040, -2 }, { 0x240, -1 }, { 0x340, 1 },
                { 0x0C0, 2 }, { 0x2C0, 3 }, { 0x1C0, 4 }, { 0x3C0, 5 }
            };
            this.SetState("0 0");
            IInputDevice device = this.CreateDevice();

            for (int i = 0; i < table.GetLength(0); i++)
            {
                // Contains, not Equal, because only the first Tick also reports axis 0; the second
                // number stays 0 afterwards.
                Assert.Contains("3," + table[i, 1], this.Tick(device, table[i, 0] + " 0"));
            }
            // 320 is 0x140, which is not in the table, so axis 3 gets 0, and 32767 gives 0 on axis
            // 0.
            Assert.Equal(new[] { "3,0", "0,0" }, this.Tick(device, "320 32767"));
        }

        [Fact]
        public void WithoutEC1TickRaisesNothing()
        {
            // With no variable set, the test expects no event even though Tick still writes a
            // state to the file.
            Environment.SetEnvironmentVariable("EC1_STATE", null);
            IInputDevice device = this.CreateDevice();

            Assert.Empty(this.Tick(device, "512 0"));
        }
    }
}
