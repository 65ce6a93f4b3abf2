/*
 * Shared test helpers. They are the "mainscene" collection, which keeps tests using App.mainscene
 * from running in parallel, a factory for rectangle shapes, and RecordingDevice. RecordingDevice
 * is a Bluetooth device that always reports itself connected, accepts every write and keeps the
 * written bytes as ASCII text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DraveBex.BluetoothLE;
using SkiaSharp;
using TalnoZo.Path;

namespace App.Tests
{
    // App.mainscene is shared: the tests that use it run one after another.
    [Xunit.CollectionDefinition("mainscene", DisableParallelization = true)]
    public class MainSceneCollection { }

    static class SceneTestShapes
    {
        public static SCShape Rect(float l, float t, float r, float b)
        {
            // Arguments are edges taken as an SKRect, not a width and height: Rect(10, 10, 30, 30)
            // is a 20 × 20 square.
            return new SCShape(new SCPath(SCPathCreate.Rect(new SKRect(l, t, r, b))), SKColors.Transparent, SKColors.Black);
        }
    }

    // A cutter that takes every byte and answers nothing.
    class RecordingDevice : ISRTBluetoothDevice
    {
        /// <summary>
        /// Each SendData call appends here; tests read it to see what the cutter got.
        /// </summary>
        public readonly StringBuilder Received = new StringBuilder();
        public event EventHandler<BluetoothState> StateChanged;
        public ValueTask<string> ReadAsync(CancellationToken cancellationToken = default) => new ValueTask<string>("");
        public string Name => "CAMEO 4";
        public bool DataAvailable => false;
        /// <summary>
        /// Starts at 20 and can be changed by callers.
        /// </summary>
        public int MaximumWriteValueLength { get; set; } = 20;
        public bool IsConnected => true;
        public void StopSend() { }
        /// <summary>
        /// Returns true at once, whatever waitForReady and the token are.
        /// </summary>
        public Task<bool> SendData(byte[] data, bool waitForReady = true, CancellationToken cancellationToken = default)
        {
            Received.Append(Encoding.ASCII.GetString(data));
            return Task.FromResult(true);
        }
        /// <summary>
        /// The stream is not read; false is the only reply.
        /// </summary>
        public Task<bool> SendStream(Stream stream, IProgress<double> progress, CancellationToken cancellation) => Task.FromResult(false);
        public bool TryConnect() => true;
        public void Sync() { }
        public void Disconnect() { }
        public BluetoothState GetState() => BluetoothState.Connected;
        public string GetStateString() => "";
        public BluetoothSignalStrength GetSignalStrength() => default;
        public string GetSignalStrengthRaw() => "";
        public string GetSignalStrengthString() => "";
        public string LastErrorText() => "";
        public string UID => "sim";
    }
}
