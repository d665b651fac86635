/*
 * Gives each editable item an identity: a new GUID when it is constructed, plus a display key
 * equal to its runtime type name.
 */
using System;
using R3.Avalanche.Types;
using GalaSoft.MvvmLight.Command;
using log4net;
using System.ComponentModel.DataAnnotations;
using GalaSoft.MvvmLight.Messaging;
using R3.Avalanche.Client.Extensibility;
using Autofac;

namespace R3.Avalanche.Client.Framework
{
    public abstract class ManagedItem : IGuiEditableItem, IHasGuid
    {
        public Guid Guid { get; set; }
        
        protected ManagedItem()
        {
            // The setter is public, so this generated value can later be replaced, for example by
            // a copy of a stored item.
            Guid = Guid.NewGuid();
        }

        public object GetKeyForDisplay()
        {
            return GetType().Name;
        }
    }
}
