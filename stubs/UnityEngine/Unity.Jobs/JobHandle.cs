// Stand-in of the engine maker's Unity.Jobs JobHandle: the stand-in runs every job when it is scheduled, so a handle is always complete.
namespace Unity.Jobs
{
    public struct JobHandle
    {
        public bool IsCompleted => true;

        public void Complete() { }

        public static void ScheduleBatchedJobs() { }

        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1) => default;
    }
}
