using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WorkflowActions;
using NLog;
using NLog.Targets;

namespace Sysabex.WorkBox.Common
{
    /// <summary>
    /// Delegate for running code inside of surrounded operations
    /// </summary>
    public delegate void CodeToRun();
    /// <summary>
    /// Delegate for setting up progress of operations
    /// </summary>
    public delegate void SetProgress(int x);
    /// <summary>
    /// Delegate for creatign an NLog Target needed for logging
    /// </summary>
    internal delegate Target CreateTarget(Attribute a, WorkflowContext c);

    /// <summary>
    /// This interface is for all Boxes that can be snapshoted aka. ticked by windows service
    /// </summary>
    public interface WBISnapshotable
    {
        /// <summary>
        /// All snapshots an object has
        /// </summary>
        List<string> Snapshots { get; }

        /// <summary>
        /// Creates a permanent snapshot for future. Time of permanent snapshot is current time.
        /// </summary>
        string CreateSnapshot();

        /// <summary>
        /// Gets all permanent properties for last snapshot of row
        /// </summary>
        string PermanentState { get; } 
    }

    /// <summary>
    /// Lookup tree node names. It is here due to ALL specific functions that handle lookup trees.
    /// </summary>
    public enum WBLookupTreeNodeName
    {
        /// <summary>
        /// Uknown is the catch-all name for a node that matches none of the named kinds; code may
        /// compare against this spelling, so keep it.
        /// </summary>
        SharePoint, BoxFunctions, SiteCollection, Site, WebCollection, Web, WebParameterCollection, ListParameterCollection, ListColumnCollection, ListContentTypeCollection, ListCollection,
        List, ListItem, CurrentItem, Uknown
    }

    /// <summary>
    /// Lookup tree node types.
    /// It is here due to the lookup query functions
    /// </summary>
    public enum WBLookupTreeNodeType
    {
        /// <summary>
        /// Collection kinds are paired with their member kinds, as ListColumnCollection with
        /// ListColumn, so a search can step from a collection to its members and back.
        /// </summary>
        SharePoint, SiteCollection, Site, WebCollection, Web, WebParameterCollection, WebParameter, ListCollection, List, ListParameterCollection, ListParameter, ListContentTypeCollection, ListContentType, ListColumnCollection, ListColumn, ListItemCollection, ListItem,
        ListItemField, BoxFunctions, CurrentItem
    }
    
    /// <summary>
    /// Lookup type for question when finding variables
    /// </summary>
    public enum WBLookupQuestionType
    {
        /// <summary>
        /// Value asks for the resolved value of a variable, while ChildrenXml asks for its children
        /// serialized as XML.
        /// </summary>
        Value, ChildrenXml
    }

    /// <summary>
    /// Types of lookup search
    /// </summary>
    public enum WBLookupTreeNodeSearchType
    {
        /// <summary>
        /// None searches only the node itself; Parent and Child say which way to walk the lookup
        /// tree.
        /// </summary>
        None, Parent, Child
    }

    /// <summary>
    /// WorkBox Variable Types
    /// </summary>
    public enum WBVariableType
    {
        String, Int, Bool, Double, DateTime, Guid, Object
    }

    /// <summary>
    /// Logging Levels
    /// </summary>
    public enum WBLogLevel
    {
        /// <summary>
        /// Members are alphabetical, not in order of severity, so comparing their numeric values
        /// says nothing about which level is more severe.
        /// </summary>
        Debug, Error, Fatal, Info, Off, Trace, Warn,
        Exception, Information, Verbose, General, Info_Progress, Medium, Debugging, Detail,
        TraceUnhandledException, FatalUnhandledException
    }

    /// <summary>
    /// Sources of logging requests
    /// </summary>
    public enum WBLogSource
    {
        Unknown, Activity, InternalActivity, Designer, WebService, XPathParser, BoxFunction,
        Condition, SESSION, WBWorkflowLogger, WorkflowEngine, WBActivityLogger, WorkFlow, All,
        SharePoint, Workflow, WorkflowActivity, Runtime, Desktop, ShareLogger
    }
}

namespace Sysabex.WorkBox.Common.WBXPathParser
{
    /// <summary>
    /// Represents possible bounds of operation ends. It is for example used when checking if end of an operation or expression exists
    /// and need to be determined how or returns where the examined code block ends.
    /// </summary>
    public enum EndsType
	    { 
	      /// <summary>
	      /// Opening and closing brackets must be counted so that nested calls end at their own
	      /// closing bracket.
	      /// </summary>
	      BRACKETS, //example: func1(func2()) - here means the first bracket found is the one after "1" and then next character is checked (thus "func2") 
		  BRACES, //example: {variableName}) - here means the first curly brace pair has finished an the first char ) is getting checked
		  COMMAS //example text,videotext) - this means first found comma stops checking and next expression starts
        }
	
    /// <summary>
    /// Possitive functions supported by XPathParser
    /// </summary>
    public enum FunctionType
    { 
	    /// <summary>
	    /// NONE sits between the named functions and the arithmetic ones, so callers should match
	    /// on names and not on numeric ranges.
	    /// </summary>
	    CEL, FLOOR, ROUND, SUM, START_WITH, CONTAINS, SUB_BEFORE, SUB_AFTER, STR_LENGTH, NORM_SPACE, CONCAT, DATE, NONE, ADD, SUB, MULT, DIV, MOD
    }

    /// <summary>
    /// Possitive logic operators supported by XPathParser
    /// </summary>
    public enum LogicType { EQUAL, LESS_THEN, LESS_THEN_OR_EQ, GRATER_THEN, GRATER_THEN_OR_EQ, NOT_EQUAL, AND, OR, NONE }

    /// <summary>
    /// Types for XPathParser
    /// </summary>
    public enum SystemType { GUID, DATE, INT, DOUBLE, BOOL, STRING }
}
