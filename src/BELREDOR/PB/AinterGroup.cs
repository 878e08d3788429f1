/*
 * Group element component: reports the Group type and returns a plain Properties set.
 */
namespace BELREDOR.PB
{
    /// <summary>
    /// 组合元素的交互组件
    /// </summary>
    public class AinterGroup : AInterBase
    {
        public Properties MProperties = new Properties();

        public override ElementType MInterType
        {
            get { return ElementType.Group; }
        }

        public override Properties Properties()
        {
            return MProperties;
        }
    }
}
