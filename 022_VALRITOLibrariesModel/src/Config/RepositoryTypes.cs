/*
 * Powers of two 1 to 128; BPM and Domain differ from CustomMetaDataRepositoryTypes values.
 */
namespace VALRITO.Libraries.Model.Config
{
    public enum RepositoryTypes
    {
        Integration = 1,
        Service = 2,
        MessageType = 4,
        EndPoint = 8,
        System = 16,
        Contract = 32,
        BPM = 64,
        Domain = 128
    }
}
