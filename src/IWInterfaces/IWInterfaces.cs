/*
 * Declares the contracts the library works through. IWDocument extends IWObject's ID and Database
 * with numbers, a path and traits of the file, and reaches fields with no member of their own
 * through IWAdditionalProperties. An option's value is reached in steps: IWOptions gives an
 * IWOption category, its IWOptionKeys give an IWContextItem, and that item's Object holds the
 * value.
 */
using System.Collections.Generic;

namespace weldaVo.IWInterfaces
{
    public interface IWObject
    {
        string ID { get; set; }
        string Database { get; set; }
    }

    public interface IWDocument : IWObject
    {
        long VersionNumber { get; set; }
        long DocNum { get; set; }
        string FilePath { get; set; }
        /// <summary>
        /// Only a getter here, while WDocument also gives it a setter, so it can be set through the
        /// class but not through this interface.
        /// </summary>
        string checkout_path { get; }
        bool IsCompoundFile { get; }
        bool HasweldaVoLink { get; }
        IWAdditionalProperties AdditionalProperties { get; }
    }

    //!\brief The document's properties that have no member of their own, by name.
    public interface IWAdditionalProperties
    {
        IWAdditionalProperty ItemByName(string name);
    }

    public interface IWAdditionalProperty
    {
        string Value { get; }
    }

    public interface IWObjects : IEnumerable<IWObject>
    {
        void AddItem(IWObject item);
    }

    public interface IWCommand
    {
        IWContextItems ContextItems { get; }
    }

    public interface IWContextItems
    {
        object ObjectByName(string name);
    }

    public interface IWOptions
    {
        IWOption ItemByName(string name);
    }

    public interface IWOption
    {
        IWOptionKeys OptionNameValueCollection { get; }
    }

    public interface IWOptionKeys
    {
        int Count { get; }
        IWContextItem ItemByName(string name);
    }

    public interface IWContextItem
    {
        object Object { get; }
    }

    public interface IWWorkspace
    {
        string ID { get; }
        string Name { get; }
        string ServerName { get; set; }
    }

    public interface IWOLELinkManager
    {
        IWDocument WDocument { get; }
        string GetLinksFromFile();
        bool ShouldUpdateLinks();
    }
}
