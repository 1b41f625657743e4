/*
 * Delegate that combines an input value with multiplexed data into one output.
 */
namespace LorreTro.FailoverClustering.ClusterHelpers
{
    public delegate TOutputData MultiplexorFunction<in TInputData, in TMultiplexedData, out TOutputData>(
        TInputData inputData, TMultiplexedData multiplexedData);
}
