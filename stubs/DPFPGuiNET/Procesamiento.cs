// Stand-in for the fingerprint reader SDK's feature extraction and matching (namespaces DPFP.Processing and
// DPFP.Verification): the reader and its matching engine are not here, so no feature set is ever extracted
// and verification never matches.
namespace DPFP.Processing
{
    public enum DataPurpose
    {
        Verification
    }

    public class FeatureExtraction
    {
        /// <summary>
        /// A sample holds no image without a reader, so no features come out of it: the feedback is None.
        /// </summary>
        public void CreateFeatureSet(Sample Sample, DataPurpose Purpose, ref Capture.CaptureFeedback CaptureFeedback, ref FeatureSet FeatureSet)
        {
            CaptureFeedback = Capture.CaptureFeedback.None;
        }
    }
}

namespace DPFP.Verification
{
    public class Verification
    {
        public class Result
        {
            public bool Verified;
        }

        /// <summary>
        /// There is no matching engine, so a feature set never matches a template.
        /// </summary>
        public void Verify(FeatureSet FeatureSet, Template Template, ref Result Result)
        {
            Result.Verified = false;
        }
    }
}
