using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Controllers;
using System;
using System.Linq;

namespace QuasaRio.Utility
{
    /// <summary>
    /// Puts each controller in an API explorer group named after the last segment of its namespace.
    /// </summary>
    public class ApiExplorerConvention : IControllerModelConvention
    {
        public void Apply(ControllerModel controller)
        {
            var Type = controller.ControllerType;
            var v = Type.Namespace.Split(new char[] { '.' }, StringSplitOptions.None);

            // Example: a controller in QuasaRio.Api.V2 lands in group V2.
            var nspace = v.Last();
            controller.ApiExplorer.GroupName = nspace;
        }
    }
}
