// Stand-in for the fingerprint reader SDK (namespace DPFP): the reader is a device that is not here, so
// this is a plain stand-in. A Template only keeps the bytes it is given, so the templates stored in the
// database (Base64 of Serialize) round-trip; Sample and FeatureSet carry nothing, since no reader fills them.
using System;

namespace DPFP
{
    /// <summary>
    /// An enrolled fingerprint, kept as the bytes DeSerialize received.
    /// </summary>
    public class Template
    {
        private byte[] datos = new byte[0];

        public void DeSerialize(byte[] bytes)
        {
            datos = (byte[])bytes.Clone();
        }

        public void Serialize(ref byte[] bytes)
        {
            bytes = (byte[])datos.Clone();
        }
    }

    /// <summary>
    /// What a reader captures. With no reader attached no sample is ever delivered.
    /// </summary>
    public class Sample
    {
    }

    /// <summary>
    /// The features extracted from a sample.
    /// </summary>
    public class FeatureSet
    {
    }
}
