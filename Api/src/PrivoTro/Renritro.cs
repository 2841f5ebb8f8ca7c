namespace PrivoTro
{
    /// <summary>
    /// PrivoTro 的路由（privotro.ashx）：Api.Renritro 按自身的命名空间查找接口类，
    /// 所以 /h5/cg_ass 找到 PrivoTro.SingOut.h5.cg_ass
    /// </summary>
    public class Renritro : Api.Renritro
    {
    }
}
