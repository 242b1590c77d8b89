namespace WelroMex.New_Core.Mediator
{
    public struct PipelineMetrics
    {
        public static string Context = "Pipeline";

        public struct Validation
        {
            /// <summary>
            /// Built from the parent context, giving "Pipeline.Validation".
            /// </summary>
            public static string Context = PipelineMetrics.Context + ".Validation";
            public static string RunningValidators = "RunningValidators";
            public static string ValidationFailures = "ValidationFailures";
        }
    }
}
