/*
 * Empty ModelBase subclass serving as the entity type of SPKCHZTJService.
 */
using Bralalia.Core;
using System.ComponentModel.DataAnnotations;

namespace API.Web.Models
{
    public class SPKCHZTJ : ModelBase
    {
    }
}
