/*
 * Three phases A, B and C, stored as uint values 0 to 2.
 */
namespace JalvaRel.Management
{
     public enum DistMeasurePhase : uint
     {
          A = 0,
          B = 1,
          C = 2,
     }
}
