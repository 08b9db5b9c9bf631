namespace ZALVORIO.SiloWeightManagement.Monitor.Updater;

/// <summary>
/// The updater's trust anchor: the public half of the key that signs Monitor update packages.
/// This is the development key whose private half is kept by stubs/ReleaseSigning; a release build puts the maker's release key here.
/// </summary>
internal static class MonitorUpdateTrust
{
    /// <summary>
    /// Verify imports this PEM and checks RSA-PSS SHA-256 signatures over manifest.json; a package
    /// signed with any other key fails with CryptographicException.
    /// </summary>
    public const string PublicKeyPem = """
        -----BEGIN PUBLIC KEY-----
        MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAqjwAt7pgj8Qf0dfrVk4J
        vDJk722p0XyPEReunppgOzFknwpz5WaFLUgE3bRvcU8fMV/Z07UrhfY1Q8luE7/w
        2qeb0RDGB2JyZ0WkD/5PMVH2Yk1g3Daa2c3pERum3rXbH7BrsqhG91B9wadxaPJk
        4OQ+2alv3zE4AxItrfOKjv6qkc6G8qFhSdnSoypuRl0EycK1LBqE95Pxz3o7eSU7
        GBnxgz7xiJyk0FJzBLsStoOzxHJdKTQgNlH0EiGgZ4wfiEX2nWnAsKSoEiGkZ1UL
        0tzeycgq8jzGLgaEAEqdKebEvhbm+cywjGIxe260GH3ZBFJy1iigMbiU++EzqZdC
        iwIDAQAB
        -----END PUBLIC KEY-----
        """;
}
