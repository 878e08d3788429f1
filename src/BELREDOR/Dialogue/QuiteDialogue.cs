namespace BELREDOR.Dialogue
{
    /// <summary>
    /// 退出APP弹窗
    /// </summary>
    public class QuiteDialogue : Dialogue
    {


    }
}
