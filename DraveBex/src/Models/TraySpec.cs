using DraveBex.Models.MatActTool;
using System;
using System.Collections.Generic;

namespace DraveBex.Models
{
    /// <summary>
    /// The specifications of the capacity and type of trays
    /// </summary>
    public class TraySpec : IDisposable
    {
        public string Name { get; private set; }
        public string TrayTypeID { get; private set; }
        public TrayType Type { get; private set; }

        public const string TrayElectrostatic = "tray_electrostatic";
        public const string TrayDebris = "tray_debris";


        /// <summary>
        /// Initialize TraySpec with <paramref name="trayType"/>
        /// </summary>
        /// <param name="trayType"></param>
        public TraySpec(TrayType trayType)
        {
            SetTray(trayType);
        }
        /// <summary>
        /// Get specific trays based on <paramref name="machineType"/>
        /// </summary>
        /// <param name="machineType"></param>
        public static IList<string> GetTrayTypes(string machineType)
        {
            var traySizes = new List<string>(); ;
            using (var tempTray = new TraySpec(TrayType.Electrostatic))
            {
                foreach (TrayType value in Enum.GetValues(typeof(TrayType)))
                {
                    tempTray.SetTray(value);
                    //Type = electrostatic or debris
                    traySizes.Add(tempTray.Name);
                }
            }
            return traySizes;
        }

        /// <summary>
        /// Convert string into TrayType
        /// </summary>
        /// <param name="trayType"></param>
        public TrayType GetTrayTypeFromString(string trayType)
        {
            switch (trayType)
            {
                case TrayElectrostatic:
                    return TrayType.Electrostatic;
                case TrayDebris:
                    return TrayType.Debris;
                default:
                    return TrayType.Electrostatic;
            }
        }

        /// <summary>
        /// Set <paramref name="trayType"/> and Name of Tray
        /// </summary>
        /// <param name="trayType"></param>
        public void SetTray(TrayType trayType)
        {
            switch (trayType)
            {
                case TrayType.Electrostatic:
                    TrayTypeID = TrayElectrostatic;
                    break;
                case TrayType.Debris:
                    TrayTypeID = TrayDebris;
                    break;
            }
            Name = TrayTypeID;
            Type = trayType;
        }

        public void SetTrayFromString(string trayTypeID)
        {
            SetTray(GetTrayTypeFromString(trayTypeID));
        }

        public override string ToString() => Name;

        public void Dispose()
        {
        }
    }

}
