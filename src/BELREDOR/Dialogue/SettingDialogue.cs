/*
 * Declares an empty dialogue type that only inherits Dialogue's behaviour.
 */
namespace BELREDOR.Dialogue
{
    public class SettingDialogue : Dialogue
    {

    }
}
