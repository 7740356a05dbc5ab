namespace ALVARIO.Reader.Shared.Communication
{
    internal class Hello1Response : Base64Serializable<Hello1Response>
    {
        /// <summary>
        /// Status.
        /// 0 == OK.
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// Error.
        /// Empty on Status == 0.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// RSA Public Key.
        /// </summary>
        public string RsaPublicKey { get; set; }

        public override void PopulateDeserializedData(Hello1Response t)
        {
            Status = t.Status;
            Error = t.Error;
            RsaPublicKey = t.RsaPublicKey;
        }

    }
}
