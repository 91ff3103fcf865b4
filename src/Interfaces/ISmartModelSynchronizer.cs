using System.Threading;
using CYVIVEX.SmartModelling.Common.Merger;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.Synchronizer;

namespace CYVIVEX.SmartModelling.Common.Interfaces
{
    public interface ISmartModelSynchronizer
    {
        //Compare smart model situation with kernel situation, merge the changes assuming situation
        //is preferred, and finally replicate the result to the kernel
        Situation SaveToKernel(ISmartModelProvider provider, Situation situation, out PerformanceMetrics pm);

        //Bidirectional sync
        Situation MergeWithKernel(ISmartModelProvider provider, Situation situation, MergeMode detailsMergeMode, CancellationToken? cancelToken);
        /// <summary>
        /// Unlike SaveToKernel, this accepts a nullable cancellation token; both hand back
        /// PerformanceMetrics through an out parameter, which implementations must assign.
        /// </summary>
        Situation SaveToKernelWithoutMerge(ISmartModelProvider provider, Situation desiredSituation, CancellationToken? cancelToken, out PerformanceMetrics pm);
    }
}
