/*
 * Renders a collection into one string by filling a template once per element, replacing {Name},
 * {Value} and {Selected} with values read from each element's JSON form. The two overloads run the
 * same steps and differ only in parameter order and in defaulting the property names to "Value"
 * and "Name".
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuasaRio.Utility.Helpers
{
    public class ListHelper
    {
        public static string ListToTemplate(string Template,object data,string ValueProperty, string NameProperty, int? SelectValue=null,string SelectName = null, string SelectedProperty = "")
        {
            List<string> strs = new List<string>();
            JArray ja = null;
            try
            {
                if (data != null)
                {
                    // Round-tripping through JSON lets any object that serializes to an array be
                    // read by property name. A single object fails to parse as an array and, like
                    // null, yields "".
                    ja = JArray.Parse(JsonConvert.SerializeObject(data));
                }
            }
            catch (System.Exception)
            {
                ja = null;
            }
            if (ja == null)
            {
                return "";
            }
            foreach (var item in ja)
            {
                var selected = false;
                // SelectValue takes precedence over SelectName and is compared as text, so 3
                // matches a value of 3 or "3".
                if (SelectValue!=null)
                {
                    if (item.Value<string>(ValueProperty) ==SelectValue.ToString())
                    {
                        selected = true;
                    }
                }
                else if (SelectName != null)
                {
                    if (item.Value<string>(NameProperty) == SelectName)
                    {
                        selected = true;
                    }
                }
                if (selected)
                {
                    // Example: template "<option value='{Value}' {Selected}>{Name}</option>",
                    // element {Value:1, Name:"A"}, SelectValue 1 and SelectedProperty "selected"
                    // give "<option value='1' selected>A</option>". {Name} is replaced first, so a
                    // name that contains "{Value}" gets filled too, and a missing property removes
                    // its placeholder.
                    strs.Add(Template.Replace("{Name}", item.Value<string>(NameProperty)).Replace("{Value}", item.Value<string>(ValueProperty)).Replace("{Selected}",SelectedProperty));
                }
                else
                {
                    strs.Add(Template.Replace("{Name}", item.Value<string>(NameProperty)).Replace("{Value}", item.Value<string>(ValueProperty)).Replace("{Selected}", ""));
                }
            }

            return string.Join("", strs);

        }

        /// <summary>
        /// Runs the same steps as the overload above, with named defaults for the property names.
        /// </summary>
        public static string ListToTemplate(string Template, object data, int? SelectValue = null, string SelectName = null, string SelectedProperty = "", string ValueProperty = "Value", string NameProperty = "Name" )
        {
            List<string> strs = new List<string>();
            JArray ja = null;
            try
            {
                if (data != null)
                {
                    ja = JArray.Parse(JsonConvert.SerializeObject(data));
                }
            }
            catch (System.Exception)
            {
                ja = null;
            }
            if (ja == null)
            {
                return "";
            }
            foreach (var item in ja)
            {
                var selected = false;
                if (SelectValue != null)
                {
                    if (item.Value<string>(ValueProperty) == SelectValue.ToString())
                    {
                        selected = true;
                    }
                }
                else if (SelectName != null)
                {
                    if (item.Value<string>(NameProperty) == SelectName)
                    {
                        selected = true;
                    }
                }
                if (selected)
                {
                    strs.Add(Template.Replace("{Name}", item.Value<string>(NameProperty)).Replace("{Value}", item.Value<string>(ValueProperty)).Replace("{Selected}", SelectedProperty));
                }
                else
                {
                    strs.Add(Template.Replace("{Name}", item.Value<string>(NameProperty)).Replace("{Value}", item.Value<string>(ValueProperty)).Replace("{Selected}", ""));
                }
            }
            return string.Join("", strs);

        }
    }
}
