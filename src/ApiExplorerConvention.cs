/*
 * Puts every controller into an API Explorer group named after the last dot-separated segment of
 * its namespace, so a controller in QuasaRio.Utility is grouped as Utility.
 */
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Controllers;
using System;
using System.Linq;

namespace QuasaRio.Utility
{
    public class ApiExplorerConvention : IControllerModelConvention
    {
        public void Apply(ControllerModel controller)
        {
            var type = controller.ControllerType;
            var segments = type.Namespace.Split(new char[] { '.' }, StringSplitOptions.None);

            var nspace = segments.Last();
            controller.ApiExplorer.GroupName = nspace;
        }
    }
}
