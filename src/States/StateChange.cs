/*
 * Seven state changes: none, activate, deactivate, show, hide, and two combined changes.
 */
namespace Blocks.States
{
    public enum StateChange
    {
        NONE,
        ACTIVATE,
        DEACTIVATE,
        SHOW,
        HIDE,
        ACTIVATE_SHOW,
        DEACTIVATE_HIDE
    }
}
