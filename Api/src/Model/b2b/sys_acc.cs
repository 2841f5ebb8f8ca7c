namespace Api.Model.b2b
{
    /// <summary>
    /// The merchant's WeChat account as read for the QR-code pay; same columns as merchant_acc.
    /// </summary>
    public class sys_acc : merchant_acc
    {
    }
}
