/*
 * Bluetooth LE scan callback that turns platform callbacks into .NET events. Each single or
 * batched result raises DeviceFound, and scan failures raise ScanFailed unless the code is
 * AlreadyStarted.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Runtime;
using Xamarin.Forms.Internals;

namespace DraveBex.Droid
{
    public class leScanCallback : ScanCallback
    {
        public event EventHandler<ScanResult> DeviceFound;
        public event EventHandler ScanFailed;

        public override void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
        {
            base.OnScanResult(callbackType, result);
            DeviceFound.Invoke(this, result);
        }

        public override void OnBatchScanResults(IList<ScanResult> results)
        {
            // Each result in the batch raises its own DeviceFound event, in list order.
            results.ForEach(result => DeviceFound.Invoke(this, result));
            base.OnBatchScanResults(results);
        }

        public override void OnScanFailed([GeneratedEnum] ScanFailure errorCode)
        {
            // An already-running scan is not reported to subscribers as a failure.
            if (errorCode != ScanFailure.AlreadyStarted)
            {
                ScanFailed?.Invoke(this, EventArgs.Empty);
            }

            base.OnScanFailed(errorCode);
        }
    }
}
