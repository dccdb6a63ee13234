/*
 * Carries one decoded remote call: the controller name, action name, argument list, content type
 * and uploaded files.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using VALRELIO.Runtime.WebUI.Controllers;

namespace VALRELIO.Runtime.WebUI.Direct
{
    /// <summary>
    /// 请求参数接收转换类
    /// </summary>
    public class DirectRequest
    {
        /// <summary>
        /// Defaults to "json" until a caller sets another value.
        /// </summary>
        private String contentType = "json";

        private String controller;
        private String action;
        private IList args;
        private IList<VALRELIOHttpFile> fileList;

        public DirectRequest()
        {
            // The file list exists from construction and has no setter, so callers add files to it
            // instead of replacing it. Args stays null until it is assigned.
            fileList = new List<VALRELIOHttpFile>();
        }

        public String ContentType
        {
            get { return contentType; }
            set { contentType = value; }
        }

        public String Controller
        {
            get { return controller; }
            set { controller = value; }
        }

        public String Action
        {
            get { return action; }
            set { action = value; }
        }

        public IList Args
        {
            get { return args; }
            set { args = value; }
        }

        public IList<VALRELIOHttpFile> FileList
        {
            get { return fileList; }
        }
    }
}
