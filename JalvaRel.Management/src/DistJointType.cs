/*
 * uint-backed joint kinds with Russian display descriptions: none, TDM only, any, cable-to-air,
 * and air-to-cable.
 */
using System.ComponentModel;

namespace JalvaRel.Management
{
     public enum DistJointType : uint
     {
          [Description("Нет")]
          Default = 0x00,
          [Description("Только TDM")]
          SingleType = 0x01,
          [Description("Любые")]
          MultipleType = 0x02,
          [Description("Кабель-Воздух")]
          CableToAir = 0x03,
          [Description("Воздух-Кабель")]
          AirToCable = 0x04
     }
}
