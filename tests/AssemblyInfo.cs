using Xunit;

// The apps keep their services in process-wide containers (SimpleIoc, DIProvider, Forms'
// Application and platform services, the Android stand-in), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
