public enum TimeTypes
{
    /// <summary>
    /// 根据时间指定
    /// </summary>
    SetTime, 
    /// <summary>
    /// 根据年龄指定
    /// </summary>
    SetAge
}

public enum UserState
{
    /// <summary>
    /// 已登陆
    /// </summary>
    Login, 
    /// <summary>
    /// 未登陆
    /// </summary>
    UnLogin
}

/// <summary>
/// AliPay starts at 1, so WXPay is 2 and default 0 matches no payment type.
/// </summary>
public enum OMPayType
{
    /// <summary>
    /// 支付宝支付
    /// </summary>
    AliPay = 1,

    /// <summary>
    /// 微信支付
    /// </summary>
    WXPay
}

public enum SetPwdState
{
    /// <summary>
    /// 修改密码
    /// </summary>
    ChangePwd,

    /// <summary>
    /// 重置密码
    /// </summary>
    ResetPwd
}

public enum RecordState
{
    /// <summary>
    /// 录制状态
    /// </summary>
    Active, 
    
    /// <summary>
    /// 停止
    /// </summary>
    UnActive
}
