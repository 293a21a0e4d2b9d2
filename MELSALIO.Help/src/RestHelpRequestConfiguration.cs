using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;

namespace MELSALIO.Help
{
    internal interface IRestRequestConfiguration
    {        
        string Product { get; set; }        
        string ProductVersion { get; set; }        
        List<string> LocalBookIDs { get; set; }        
        string HelpLanguage { get; set; }        
        bool UsingHttps { get; set; }        
        string DeliveryDataServer { get; set; }        
        int Port { get; set; }        
        string MainUriRest { get; set; }        
        string OdbUri { get; set; }        
        string AliasRest { get; set; }        
        string MethodRest { get; set; }        
        string MethodRestDestination { get; set; }        
    }

    /// <summary>
    /// Implementation of IRestRequestConfiguration.
    /// Creates a basic configuration for REST HTTP requests.
    /// For more information see https://help.sap.com/viewer/6f7cf1556175401f8092b65aa09bcec9/CLOUD/en-US/5b6953f7d4c444c985fbda7ce6fccd44.html.
    /// </summary>
    internal class RestRequestConfiguration : IRestRequestConfiguration
    {
        /// <summary>
        /// Request string sent to REST API includes basic configuration information.
        /// Consists of MainUri, Alias, Method, MethodDestination, Product, ProductVersion, HelpLanguage, OdbUri and LocalBookIDs.
        /// </summary>
        internal string RequestString
        {
            get
            {
                // Reading this property writes back. Product, ProductVersion and HelpLanguage are
                // split on "::" and reassigned through their setters, and Group may be replaced.
                // The result of All is discarded and serves only as a loop. All stops at the first
                // false, so a null value skips the properties enumerated after it. GetProperties
                // finds these three only because they are public.
                this.GetType().GetProperties().Where(p => p.Name.Equals("Product")
                    || p.Name.Equals("ProductVersion") 
                    || p.Name.Equals("HelpLanguage"))
                    .All(p => 
                    {
                        if(p.GetValue(this) == null) return false;
                        // Only an exact two-part split sets Group. For "p::g::x" the first part
                        // "p" is kept and the rest is dropped without setting Group.
                        string[] statementArray = ((string)p.GetValue(this)).Split(new string[] {"::"},StringSplitOptions.None);
                        switch(p.Name)
                        {
                            case "Product":
                                Product = statementArray[0];
                                if(statementArray.Length == 2)
                                {
                                   Group = statementArray[1];
                                }
                                return true;
                            case "ProductVersion":
                                ProductVersion = statementArray[0];
                                if(statementArray.Length == 2)
                                {
                                   Group = statementArray[1];
                                }
                                return true;
                            case "HelpLanguage":
                                HelpLanguage = statementArray[0];
                                if(statementArray.Length == 2)
                                {
                                   Group = statementArray[1];
                                }
                                return true;
                            default: return false;
                        }
                    });

                return (UsingHttps ? $"https://{DeliveryDataServer}:{Port}{MainUriRest}{AliasRest}{OdbUri}" : $"http://{DeliveryDataServer}{MainUriRest}{AliasRest}{OdbUri}") 
                    + $"?{HttpUtility.ParseQueryString(string.Empty)}".Insert(0,MethodRest + MethodRestDestination)
                    + $"{(!String.IsNullOrEmpty(_product) ? "&product=" + Product : string.Empty)}"
                    + $"{(!String.IsNullOrEmpty(_group) ? "::" + Group : string.Empty)}"
                    + $"{(!String.IsNullOrEmpty(_productVersion) ? "&productVersion=" + ProductVersion : string.Empty)}"
                    + $"{(!String.IsNullOrEmpty(_group) ? "::" + Group : string.Empty)}"
                    + $"{(!String.IsNullOrEmpty(_helpLanguage) ? "&lang=" + HelpLanguage : string.Empty)}"
                    + $"{(!String.IsNullOrEmpty(_group) ? "::" + Group : string.Empty)}"
                    + $"{(LocalBookIDs != null && LocalBookIDs.Count > 0 ? String.Join(String.Empty,LocalBookIDs.Select(s => $"&localBookIds={s}").ToList()) : String.Empty)}";
            }
        }

        /// <summary>
        /// Contains the target product if Product contains a group.
        /// </summary>
        private string _product;

        /// <summary>
        /// Name of the product or path consisting of collections ending with a product.
        /// </summary>        
        public string Product
        { 
            get
            {
                return _product;
            }

            set
            {             
                // All three setters share one _group, so the first value assigned with a "::"
                // suffix fixes the group for the others. Until then the value is split, and only
                // an exact two-part split sets the group. After that, only the suffix "::" plus
                // that group is removed. Example: Product "p::g" gives "p" and group "g", and a
                // later ProductVersion "v::h" stays "v::h". A null value throws.
                if(String.IsNullOrEmpty(_group))
                {
                    string[] statementArray = value.Split(new string[] {"::"},StringSplitOptions.None);
                    _product = statementArray[0];
                    if(statementArray.Length == 2)
                    {
                        _group = statementArray[1];
                    }
                }
                else
                {
                   _product = value.Replace("::" + _group,String.Empty); 
                }
            }
        }
        /// <summary>
        /// Contains the target productVersion if ProductVersion contains a group.
        /// </summary>
        private string _productVersion;
        /// <summary>
        /// Name of the productVersion or path consisting of collections ending with a productVersion.
        /// </summary>
        
        public string ProductVersion
        { 
            get
            {
                return _productVersion;
            }

            set
            {
                // Same rules as Product, sharing its _group.
                if(String.IsNullOrEmpty(_group))
                {
                    string[] statementArray = value.Split(new string[] {"::"},StringSplitOptions.None);
                    _productVersion = statementArray[0];
                    if(statementArray.Length == 2)
                    {
                        _group = statementArray[1];
                    }
                }
                else
                {
                   _productVersion = value.Replace("::" + _group,String.Empty); 
                }
            }
        }
        /// <summary>
        /// Contains the target helpLanguage if HelpLanguage contains a group.
        /// </summary>
        private string _helpLanguage;
        /// <summary>
        /// Name of the helpLanguage or path consisting of collections ending with a helpLanguage.
        /// </summary>        
        public string HelpLanguage
        { 
            get
            {
                return _helpLanguage;
            }

            set
            {
                // Same rules as Product, sharing its _group.
                if(String.IsNullOrEmpty(_group))
                {
                    string[] statementArray = value.Split(new string[] {"::"},StringSplitOptions.None);
                    _helpLanguage = statementArray[0];
                    if(statementArray.Length == 2)
                    {
                        _group = statementArray[1];
                    }
                }
                else
                {
                   _helpLanguage = value.Replace("::" + _group,String.Empty); 
                }
            }
        }
        /// <summary>
        /// Contains group information from target information if found.
        /// </summary>
        private string _group;
        /// <summary>
        /// Gets or sets group information from target information if found.
        /// </summary>
        internal string Group
        {
            get
            {
                return _group;
            }

            // The value is stored without parsing. Replacing it changes what later Product,
            // ProductVersion and HelpLanguage assignments strip.
            set
            {
                _group = value;
            }
        }
        /// <summary>
        /// Contains the target state information from Product if found.
        /// </summary>
        internal string _state;
        /// <summary>
        /// Gets or sets a list of localBookIds.
        /// Used for API calls that compare custom help books to those delivered from help library.
        /// </summary>
        public List<string> LocalBookIDs {get;set;}

        /// <summary>
        /// Gets or sets whether http or https is supposed to be used for requests.
        /// May be changed after constructing object.
        /// Defaults to true if given value distinguishes.
        /// </summary>
        public bool UsingHttps {get;set;} = true;

        /// <summary>
        /// Gets or sets the address of Delivery Data Service.
        /// May be changed after constructing object.
        /// </summary>
        public string DeliveryDataServer {get; set;}

        /// <summary>
        /// Gets or sets the port of Delivery Data Service.
        /// May be changed after constructing object.
        /// </summary>
        public int Port {get;set;}

        /// <summary>
        /// Gets or sets the uri to main node in Delivery Data Service.
        /// May be changed after constructing object.
        /// </summary>
        public string MainUriRest {get;set;}

        /// <summary>
        /// Gets or sets the OData puzzle piece for User Assistance.
        /// May be changed after constructing object.
        /// </summary>
        public string OdbUri {get;set;}

        /// <summary>
        /// Gets or sets API's Alias for e.g. MetadataLanguage endpoints.
        /// May be changed after constructing object.
        /// </summary>
        public string AliasRest {get;set;}

        /// <summary>
        /// Gets or sets the API's Method for e.g. MetadataLanguage endpoints.
        /// May be changed after constructing object.
        /// </summary>
        public string MethodRest {get;set;}

        /// <summary>
        /// Gets or sets an additional detail to method.
        /// May be changed after constructing object.
        /// </summary>
        public string MethodRestDestination {get;set;}
    }
}
