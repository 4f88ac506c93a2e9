/*
 * Auto-healing states numbered 0 to 3, with IDLE as default.
 */
namespace VALRITO.Libraries.Model.Config
{
    public enum AutoHealingState
    {
        IDLE,
        PENDING,
        SUCCESFUL,
        ERROR
    }
}
