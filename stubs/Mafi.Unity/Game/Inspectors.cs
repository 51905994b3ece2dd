// Stand-in for the game's Mafi.Unity assembly (entity inspector windows): a plain replacement so the mod runs outside the game.
using System;
using System.Collections.Generic;
using Mafi.Core.Entities.Static;
using Mafi.Core.Factory.Machines;
using Mafi.Localization;
using Mafi.Unity.UiToolkit;
using Mafi.Unity.UiToolkit.Library;

namespace Mafi.Unity.Ui.Library.Inspectors
{
    /// <summary>A window that shows one entity of type T; its title bar drags it.</summary>
    public abstract class BaseInspector<T> : Window where T : StaticEntity
    {
        public T Entity { get; private set; }

        protected BaseInspector(LocStrFormatted title) : base(title)
        {
            MakeMovable();
        }

        public void SetEntity(T entity)
        {
            Entity = entity;
        }
    }

    public class MachineInspector : BaseInspector<Machine>
    {
        public MachineInspector() : base(new LocStrFormatted("Machine"))
        {
        }
    }

    public class EntityInspector : BaseInspector<StaticEntity>
    {
        public EntityInspector() : base(new LocStrFormatted("Building"))
        {
        }
    }

    /// <summary>Opens the inspector of a clicked entity; one inspector instance per kind, reused.</summary>
    public class InspectorsManager
    {
        private readonly UiRoot m_uiRoot;
        private readonly Dictionary<Type, Window> m_existingInstances = new Dictionary<Type, Window>();

        public InspectorsManager(UiRoot uiRoot)
        {
            m_uiRoot = uiRoot;
        }

        /// <summary>Closes the open inspectors, then opens the one for the entity.</summary>
        public Window OpenInspector(StaticEntity e)
        {
            CloseAll();
            if (e is Machine machine)
            {
                MachineInspector inspector = getOrCreate<MachineInspector>();
                inspector.SetEntity(machine);
                inspector.Open(m_uiRoot, UiLayer.Windows);
                return inspector;
            }
            EntityInspector entityInspector = getOrCreate<EntityInspector>();
            entityInspector.SetEntity(e);
            entityInspector.Open(m_uiRoot, UiLayer.Windows);
            return entityInspector;
        }

        public void CloseAll()
        {
            foreach (Window window in m_existingInstances.Values)
            {
                if (window.IsOpen) window.Close();
            }
        }

        private TInspector getOrCreate<TInspector>() where TInspector : Window, new()
        {
            if (m_existingInstances.TryGetValue(typeof(TInspector), out Window existing)) return (TInspector)existing;
            var created = new TInspector();
            m_existingInstances.Add(typeof(TInspector), created);
            return created;
        }
    }
}
