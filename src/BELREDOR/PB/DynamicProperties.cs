namespace BELREDOR.PB
{
    /// <summary>
    /// 动图属性
    /// </summary>
    [System.Serializable]
    public class DynamicProperties : Properties
    {
    }
}
