/*
 * Extends argument conversion so a controller parameter of type VALRELIOHttpFile, or an array of
 * it, is filled from the request's uploaded files. The request argument holds a field name, or a
 * list of names, and each name is matched against DirectRequest.FileList. Every other parameter
 * type goes to the base conversion.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using VALRELIO.Runtime.WebUI.Controllers;
using VALRELIO.Runtime.WebUI.Direct;

namespace VALRELIO.Runtime.WebUI.Web.Invokers
{
    class FileUploadUIControllerInvoker: UIControllerInvoker
    {
        internal override object ConvertToMethodArg(DirectRequest req, Type argType, object jsonArg)
        {
            if (argType.IsArray)
            {
                Type itemType = argType.GetElementType();
                if (typeof(VALRELIOHttpFile).IsAssignableFrom(itemType))
                {
                   // For an array the argument must be a list of names. JSON ["a","b"] yields a
                   // two-element array holding the files posted as a and b, with null where no
                   // file matches.
                   IList arrayArg = (IList)jsonArg;
                   int length = arrayArg.Count;
                   Array arr = Array.CreateInstance(itemType, length);
                   for (int i = 0; i < length; ++i)
                   {
                       var fieldName = arrayArg[i];
                       var obj = this.InitFileArg(req.FileList, (string)Translator.GetNodeValue(fieldName));
                       arr.SetValue(obj, i);
                   }
                   
                   return arr;
                }
            }
            else if (typeof(VALRELIOHttpFile).IsAssignableFrom(argType))
            {
                return this.InitFileArg(req.FileList, (string)Translator.GetNodeValue(jsonArg));
            }
            // Arrays of other element types also fall through to here.
            return base.ConvertToMethodArg(req, argType, jsonArg);
        }

        /// <summary>
        /// Scans the list in order and returns the first file whose field name matches exactly
        /// (case-sensitive), or null when none does.
        /// </summary>
        private object InitFileArg(IList<VALRELIOHttpFile> fileList, string fieldName)
        {
            object value = null;
            foreach (VALRELIOHttpFile item in fileList)
            {
                if (item.FieldName == fieldName)
                {
                    value = item;
                    break;
                }
            }
            return value;
        }
    }
}
