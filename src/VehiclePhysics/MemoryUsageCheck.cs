/*
 * Completes on its first evaluation and never fails itself; it reports total memory consumption as
 * a TeamCity build statistic keyed by the given prefix plus "MEM".
 */
using System;

namespace VehiclePhysics
{
    public class MemoryUsageCheck : TimedCheck
    {
        private string statistics;
        public MemoryUsageCheck(Type stateClass, string statistics, string name, float timeout = 20) : base(stateClass, timeout, name)
        {
            this.statistics = statistics;
        }
        protected override void Evaluate(out bool completed, out bool failed, CheckRunner reportProps)
        {
            failed = false;
            string memory = NativeToolsPluginManager.GetTotalMemoryConsumption();
            reportProps.Report(this.BuildStatisticMessage(this.statistics + "MEM", memory));
            completed = true;
        }
    }
}
