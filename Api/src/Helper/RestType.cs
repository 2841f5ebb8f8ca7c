/*
 * Result codes whose numeric values are HTTP status code numbers.
 */
using System.Web;

namespace Api.Helper
{

    public enum RestType
    {
        RestOK = 200,
        RestCant = 301,
        RestError = 400,
        RestUnauthorized = 401,
        RestForbidden = 403,
        RestNoFound = 404,
        RestSysError = 500
    };

}
