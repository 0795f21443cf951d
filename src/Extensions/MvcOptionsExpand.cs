using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRio.Utility.Extensions {
  /// <summary>
  /// Mvc路由配置类型
  /// </summary>
  public class RouteConvention : IApplicationModelConvention {
    /// <summary>
    /// 中央路由前缀
    /// </summary>
    private readonly AttributeRouteModel _centralPrefix;

    /// <summary>
    /// 命名空间
    /// </summary>
    private readonly string _controllerNamespace;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="routeTemplateProvider">模板</param>
    /// <param name="controllerNamespace">命名空间</param>
    /// <exception cref="ArgumentNullException"></exception>
    public RouteConvention(IRouteTemplateProvider routeTemplateProvider, string controllerNamespace) {
      _centralPrefix = new AttributeRouteModel(routeTemplateProvider);
      _controllerNamespace = controllerNamespace;
    }

    /// <summary>
    /// 应用路由设置
    /// </summary>
    /// <param name="application"></param>
    public void Apply(ApplicationModel application) {
      //遍历控制器模型
      foreach (var controller in application.Controllers) {
        // Compares case-insensitively; a controller type with no namespace matches no prefix.
        if (controller.ControllerType.Namespace?.ToLower() == _controllerNamespace.ToLower()) {
          // Controllers without any route attribute first get "[controller]/[action]", so the
          // prefix step below covers them too.
          var matchedSelectors = controller.Selectors.Where(x => x.AttributeRouteModel == null).ToList();
          if (matchedSelectors.Any()) {
            foreach (var selectorModel in matchedSelectors) {
              selectorModel.AttributeRouteModel = new AttributeRouteModel(new RouteAttribute("[controller]/[action]"));
            }
          }

          //获取已标记的路由模板   
          var matchedMSelectors = controller.Selectors.Where(x => x.AttributeRouteModel != null).ToList();
          if (matchedMSelectors.Any()) {
            foreach (var selectorModel in matchedMSelectors) {
              // Combining leaves an absolute template, one starting with "/" or "~/", unprefixed.
              selectorModel.AttributeRouteModel = AttributeRouteModel.CombineAttributeRouteModel(_centralPrefix, selectorModel.AttributeRouteModel);
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// MVC路由分组策略
  /// </summary>
  public static class MvcOptionsExpand {
    /// <summary>
    /// 计分组
    /// </summary>
    /// <param name="opts"></param>
    /// <param name="routeAttribute"></param>
    /// <param name="controllerNamespace"></param>
    public static void UseNamespaceGroup(this MvcOptions opts, IRouteTemplateProvider routeAttribute, string controllerNamespace) {
      // Only the ApiExplorerConvention is registered; routeAttribute and controllerNamespace are
      // not used.
      opts.Conventions.Add(new ApiExplorerConvention());
    }

    /// <summary>
    /// 中央路由前缀
    /// </summary>
    /// <param name="opts"></param>
    /// <param name="routeAttribute"></param>
    /// <param name="controllerNamespace"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public static void UseCentralRoutePrefix(this MvcOptions opts, IRouteTemplateProvider routeAttribute, string controllerNamespace = "") {
      // Inserted at index 0 so it runs before conventions added earlier, and later conventions see
      // the prefixed routes.
      opts.Conventions.Insert(0, new RouteConvention(routeAttribute, controllerNamespace));
    }

    /// <summary>
    /// 使用路由约定
    /// </summary>
    /// <param name="opts">MVC路由</param>
    /// <param name="routeConventions">自定义路由约定</param>
    public static void UseCentralRoutePrefix(this MvcOptions opts, params RouteConvention[] routeConventions) {
      // Each insert goes to index 0, so the conventions end up in reverse order and the last one
      // passed runs first.
      foreach (var conventions in routeConventions) {
        opts.Conventions.Insert(0, conventions);
      }
    }
  }
}
