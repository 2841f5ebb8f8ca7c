/*
 * Class with no members beyond an empty parameterless constructor.
 */
using Api;
using Api.Model;
using PrivoTro.Model;
using PrivoTro.Model.h5;
using System.Web;

namespace PrivoTro.SingOut.h5
{
    public class oper
    {
        public oper()
        {

        }
    }
}
