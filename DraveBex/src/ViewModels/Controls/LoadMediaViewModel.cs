/*
 * Stores the cut job manager and Bluetooth manager it is constructed with and follows the standard
 * disposable pattern. Disposal only records that it happened.
 */
using System;
using DraveBex.Cutting;
using Xamarin.Forms;
using DraveBex.BluetoothLE;
using DraveBex.Models;
using CommunityToolkit.Mvvm.ComponentModel;


namespace DraveBex.ViewModels.Controls
{
    public partial class LoadMediaViewModel : ViewModelBase, IDisposable
    {

        #region Private data

        private readonly ICutJobManager cutJobManager;
        private readonly ISRTBluetoothManager btManager;

        #endregion

        #region Backing fields
        private bool disposedValue;
 

        #endregion

        #region Constructors
        public LoadMediaViewModel(ICutJobManager cutJobManager, ISRTBluetoothManager btManager)
        {
            this.cutJobManager = cutJobManager;
            this.btManager = btManager;
        }
        #endregion


        #region IDisposable
        /// <summary>
        /// The first call sets the flag. Later calls, with either argument, find it set and change
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

       

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
