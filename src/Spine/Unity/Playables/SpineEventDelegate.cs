/*
 * Callback type for handlers that receive one Event object.
 */
namespace Spine.Unity.Playables
{
    public delegate void SpineEventDelegate(Event e);
}
