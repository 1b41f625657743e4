using System;
using System.Linq;
using System.Management;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    public class ComputerSystem
    {
        #region Инициализация

        private ComputerSystem(ManagementScope scope, ManagementBaseObject mbo, bool onlyProperties)
        {
            Init(mbo);

            // Path and Scope are built from the scope only for the scope-based constructor; the
            // ManagementObject constructor passes onlyProperties true and sets them from the
            // object itself.
            if (scope != null && !onlyProperties)
            {
                Path = scope.Path.Clone();
                // The relative path comes from the object's own __RELPATH, so Path points at this
                // exact VM within the cloned scope path. Cloning keeps the caller's scope path
                // unchanged.
                Path.RelativePath = mbo.TryGetPropertyValue<string>("__RELPATH");
                Scope = scope;
            }
        }

        public ComputerSystem(ManagementObject mo) : this(null, mo, true)
        {
            Path = mo.Path;
            Scope = mo.Scope;
        }

        public ComputerSystem(ManagementScope scope, ManagementBaseObject mbo) : this(scope, mbo, false)
        {
        }

        /// <summary>
        /// Re-reads the WMI properties only; Path and Scope are kept, so a refresh must come from
        /// the same VM.
        /// </summary>
        protected void Refresh(ManagementBaseObject mbo)
        {
            Init(mbo);
        }

        private void Init(ManagementBaseObject mbo)
        {
            Caption = mbo.TryGetPropertyValue<string>("Caption");
            Name = mbo.TryGetPropertyValue<string>("ElementName");

            // Name holds the VM GUID as text; when it does not parse, VmId keeps its previous
            // value, which is Guid.Empty on first load.
            Guid vmId;
            if (Guid.TryParse(mbo.TryGetPropertyValue<string>("Name"), out vmId))
                VmId = vmId;

            // Raw WMI numbers are cast without range checks; an unlisted code becomes an unnamed
            // enum value.
            HealthState = (HealthState)mbo.TryGetPropertyValue<ushort>("HealthState");
            EnabledState = (EnabledState)mbo.TryGetPropertyValue<ushort>("EnabledState");
            State = VirtCommonHelper.ConvertVmComputerSystemEnabledState(EnabledState);

            // The generic Other state is refined from the free-text OtherEnabledState, which only
            // some hosts provide.
            if (State == VmComputerSystemState.Other && mbo.ContainProperty("OtherEnabledState"))
                State = VirtCommonHelper.ConvertVmComputerSystemOtherState(mbo.TryGetPropertyValue<string>("OtherEnabledState"));

            var operationalStatus = mbo.TryGetPropertyValue<ushort[]>("OperationalStatus");
            // A missing or empty status list becomes an empty array, so Statuses is never null
            // after Init.
            Statuses = operationalStatus == null || operationalStatus.Length == 0 ? new VmComputerSystemOperationalStatus[0] : operationalStatus.Select(v => (VmComputerSystemOperationalStatus) v).ToArray();

            // ReplicationHealth and StatusDescriptions are left untouched when the property is
            // absent, so after a refresh they can keep values from an earlier read.
            if (mbo.ContainProperty("ReplicationHealth"))
                ReplicationHealth = (ReplicationHealth)mbo.TryGetPropertyValue<ushort>("ReplicationHealth");

            if(mbo.ContainProperty("StatusDescriptions"))
                StatusDescriptions = mbo.TryGetPropertyValue<string[]>("StatusDescriptions");
        }

        #endregion
        #region Простые атрибуты

        /// <summary>
        /// Возвращает значение, указывающее, относится ли область видимости к пространству имен виртуализации v2.
        /// </summary>        
        public bool IsV2 => Scope.IsVirtualizationV2NamespaceScope();

        /// <summary>
        /// Область видимости WMI.
        /// </summary>
        public ManagementScope Scope { get; }

        /// <summary>
        /// Информация для доступа к WMI объекту ВМ.
        /// </summary>
        public ManagementPath Path { get; }

        #endregion

        #region Свойства WMI объекта

        /// <summary>
        /// Описанине ВМ.
        /// </summary>
        public string Caption { get; private set; }

        /// <summary>
        /// Имя ВМ.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Id ВМ.
        /// </summary>
        public Guid VmId { get; private set; }

        /// <summary>
        /// Значение перечислимого типа, определяющее готовность ВМ к работе.
        /// </summary>
        public HealthState HealthState { get; private set; }

        /// <summary>
        /// Значение перечислимого типа, указывающее, включен ли виртуальный компьютер и доступен ли он для выполнения команд.
        /// </summary>
        public EnabledState EnabledState { get; private set; }

        /// <summary>
        /// Текущее состояние ВМ.
        /// </summary>
        public VmComputerSystemState State { get; private set; }

        /// <summary>
        /// Массив значений, определяемых свойством Operational Status (Операционное состояние) клиентской ОС данной ВМ.
        /// </summary>
        public VmComputerSystemOperationalStatus[] Statuses { get; private set; }

        /// <summary>
        /// Значение перечислимого типа, указывающее работоспособность репликации ВМ.
        /// </summary>
        public ReplicationHealth ReplicationHealth { get; private set; }

        /// <summary>
        /// Массив описаний кодов состояния элементов для этой ВМ.
        /// </summary>
        public string[] StatusDescriptions { get; private set; }

        #endregion

        public override string ToString()
        {
            // Throws when Path is null, which happens for a scope-based instance built with a null
            // scope.
            return Path.Path;
        }

        #region Удобные свойства

        /// <summary>
        /// Возвращает значение, указывающее на то, что для ВМ настроена репликация.
        /// </summary>
        public bool IsReplica => ReplicationHealth != ReplicationHealth.NotApplicable;
        /// <summary>
        /// Возвращает значение, указывающее на неизвестное состояние ВМ.
        /// </summary>
        public bool IsUnknown => State.IsUnknown();

        /// <summary>
        /// Возвращает значение, указывающее на то, что ВМ сохранена.
        /// </summary>
        public bool IsSaved => State.IsSaved();

        /// <summary>
        /// Возвращает значение, указывающее на то, что ВМ остановлена.
        /// </summary>
        public bool IsStopped => State.IsPowerOff();

        /// <summary>
        /// Возвращает значение, указывающее на то, что ВМ запущена.
        /// </summary>
        public bool IsRunning => State.IsRunning();

        /// <summary>
        /// Возвращает значение, указывающее на то, что ВМ запускается или возобновляется.
        /// </summary>
        public bool IsStarting => State.IsStarting() || State.IsResuming();

        /// <summary>
        /// Возвращает значение, указывающее на то, что ВМ сохраняется.
        /// </summary>
        public bool IsSaving => State.IsSaving();

        /// <summary>
        /// Возвращает значение, указывающее на то, что ВМ останавливается.
        /// </summary>
        public bool IsStopping => State.IsStopping();

        /// <summary>
        /// Возвращает значение, указывающее на то, что ВМ приостановлена.
        /// </summary>
        public bool IsPaused => State.IsPaused();

        /// <summary>
        /// Возвращает значение, указывающее на то, что ВМ в состоянии приостановки.
        /// </summary>
        public bool IsPausing => State.IsPausing();

        /// <summary>
        /// Возвращает значение, указывающее на то, что компонент состоит в неработоспособном состоянии.
        /// Проверьте <see cref="HealthState"/> и <see cref="Statuses"/> для точной информации о состоянии компонента.
        /// </summary>
        public bool IsCritical => IsDegraded || HealthState.IsCriticalFailure() || (Statuses != null && Statuses.Contains(VmComputerSystemOperationalStatus.PredictiveFailure)) || ReplicationHealth == ReplicationHealth.Critical;

        /// <summary>
        /// Возвращает значение, указывающее на то, что компонент срабатывает предупреждение о состоянии.
        /// Проверьте <see cref="HealthState"/> и <see cref="Statuses"/> для точной информации о состоянии компонента.
        /// </summary>
        public bool IsWarning => HealthState.IsWarning() || HealthState.IsNonCriticalFailure() || ReplicationHealth == ReplicationHealth.Warning;

        /// <summary>
        /// Возвращает значение, указывающее на то, что компонент находится в рабочем состоянии.
        /// Проверьте <see cref="HealthState"/> и <see cref="Statuses"/> для точной информации о состоянии компонента.
        /// </summary>
        public bool IsInService => Statuses != null && Statuses.Contains(VmComputerSystemOperationalStatus.InService);

        /// <summary>
        /// Возвращает значение, указывающее на то, что ВМ перемещается путем снимка, живой миграции, быстрой миграции или хранилища.
        /// </summary>
        public bool IsMigrating => Statuses != null && Statuses.Contains(VmComputerSystemOperationalStatus.MigratingVirtualMachine);

        /// <summary>
        /// Возвращает значение, указывающее на то, что ВМ находится операции по удалению снимков.
        /// </summary>
        public bool IsMergingDisks => Statuses != null && Statuses.Contains(VmComputerSystemOperationalStatus.MergingDisks);

        /// <summary>
        /// Возвращает значение, указывающее на то, что ВМ находится в критическом состоянии.
        /// </summary>
        public bool IsDegraded => Statuses != null && Statuses.Contains(VmComputerSystemOperationalStatus.Degraded);

        /// <summary>
        /// Возвращает значение, указывающее на то, что ВМ экспортируется.
        /// </summary>
        public bool IsExporting => Statuses != null && Statuses.Contains(VmComputerSystemOperationalStatus.ExportingVirtualMachine);
        #endregion
    }
}
