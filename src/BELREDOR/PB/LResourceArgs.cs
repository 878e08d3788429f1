/*
 * Carries a pair of callbacks for a resource request: one receives the loaded resource, the other
 * an error message.
 */
namespace BELREDOR.PB
{
    /// <summary>
    /// 资源请求的回调：成功时得到资源，失败时得到错误信息
    /// </summary>
    public class LResourceArgs<T>
    {
        public ResourceAction<T> SuccessAction;
        public ResourceAction<string> ErrorAction;

        public LResourceArgs(ResourceAction<T> successAction, ResourceAction<string> errorAction)
        {
            SuccessAction = successAction;
            ErrorAction = errorAction;
        }
    }
}
