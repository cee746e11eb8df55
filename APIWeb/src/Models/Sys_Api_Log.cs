/*
 * Declares an empty Sys_Api_Log class with no members or behavior.
 */
using System.Web;
using Bralalia.Core;
using Bralalia.Data;
namespace API.Web.Models
{
    public class Sys_Api_Log
    {
    }
}
