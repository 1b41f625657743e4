/*
 * Declares an internal contract of a nullable NeedCompactation flag and Compact.
 */
namespace LorreTro.FailoverClustering.Interfaces {
    internal interface IWeakEventContainer {
        bool? NeedCompactation { get; set; }
        void Compact();
    }
}
