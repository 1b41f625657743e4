#pragma warning disable 1591

namespace LorreTro.RulesManagement
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="ScheduleSettings")]
	internal class DbScheduleSettings : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private System.Guid _ScheduleId;
		
		private string _Name;
		
		private string _Description;
		
		private System.Nullable<System.DateTime> _LastRunTime;
		
		private System.Nullable<System.DateTime> _NextRunTime;

		private string _Definition;

		private int _State;

		private System.Nullable<System.DateTime> _StartDateTime;

		private System.Nullable<System.DateTime> _EndDateTime;

		public DbScheduleSettings()
		{
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ScheduleId", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid ScheduleId
		{
			get
			{
				return this._ScheduleId;
			}
			set
			{
				if ((this._ScheduleId != value))
				{
					this.SendPropertyChanging();
					this._ScheduleId = value;
					this.SendPropertyChanged("ScheduleId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="nvarchar(260) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				if ((this._Name != value))
				{
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Description", DbType="nvarchar(1024)", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
		public string Description
		{
			get
			{
				return this._Description;
			}
			set
			{
				if ((this._Description != value))
				{
					this.SendPropertyChanging();
					this._Description = value;
					this.SendPropertyChanged("Description");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastRunTime", DbType="datetime NULL", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<System.DateTime> LastRunTime
		{
			get
			{
				return this._LastRunTime;
			}
			set
			{
				if ((this._LastRunTime != value))
				{
					this.SendPropertyChanging();
					this._LastRunTime = value;
					this.SendPropertyChanged("LastRunTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NextRunTime", DbType="datetime NULL", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<System.DateTime> NextRunTime
		{
			get
			{
				return this._NextRunTime;
			}
			set
			{
				if ((this._NextRunTime != value))
				{
					this.SendPropertyChanging();
					this._NextRunTime = value;
					this.SendPropertyChanged("NextRunTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Definition", DbType="ntext NULL", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
		public string Definition
		{
			get
			{
				return this._Definition;
			}
			set
			{
				if ((this._Definition != value))
				{
					this.SendPropertyChanging();
					this._Definition = value;
					this.SendPropertyChanged("Definition");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_State", DbType="int NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public int State
		{
			get
			{
				return this._State;
			}
			set
			{
				if ((this._State != value))
				{
					this.SendPropertyChanging();
					this._State = value;
					this.SendPropertyChanged("State");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StartDateTime", DbType="datetime NULL", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<System.DateTime> StartDateTime
		{
			get
			{
				return this._StartDateTime;
			}
			set
			{
				if ((this._StartDateTime != value))
				{
					this.SendPropertyChanging();
					this._StartDateTime = value;
					this.SendPropertyChanged("StartDateTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EndDateTime", DbType="datetime NULL", CanBeNull=true, UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<System.DateTime> EndDateTime
		{
			get
			{
				return this._EndDateTime;
			}
			set
			{
				if ((this._EndDateTime != value))
				{
					this.SendPropertyChanging();
					this._EndDateTime = value;
					this.SendPropertyChanged("EndDateTime");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name = "MonitoringTrendData")]
	internal class MonitoringTrendData : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private System.Guid _id;
		
		private System.Guid _idComputer;
		
		private int _trendType;
		
		private int _resourceType;
		
		private System.DateTime _dateUpdated;

        private System.DateTime _dateStarted;
		
		public MonitoringTrendData()
		{
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid id
		{
			get
			{
				return this._id;
			}
			set
			{
				if ((this._id != value))
				{
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_idComputer", DbType="UniqueIdentifier NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public System.Guid idComputer
		{
			get
			{
				return this._idComputer;
			}
			set
			{
				if ((this._idComputer != value))
				{
					this.SendPropertyChanging();
					this._idComputer = value;
					this.SendPropertyChanged("idComputer");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_trendType", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int trendType
		{
			get
			{
				return this._trendType;
			}
			set
			{
				if ((this._trendType != value))
				{
					this.SendPropertyChanging();
					this._trendType = value;
					this.SendPropertyChanged("trendType");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_resourceType", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int resourceType
		{
			get
			{
				return this._resourceType;
			}
			set
			{
				if ((this._resourceType != value))
				{
					this.SendPropertyChanging();
					this._resourceType = value;
					this.SendPropertyChanged("resourceType");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dateUpdated", DbType="DateTime NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public System.DateTime dateUpdated
		{
			get
			{
				return this._dateUpdated;
			}
			set
			{
				if ((this._dateUpdated != value))
				{
					this.SendPropertyChanging();
					this._dateUpdated = value;
					this.SendPropertyChanged("dateUpdated");
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dateStarted", DbType="DateTime NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public System.DateTime dateStarted
        {
            get
            {
                return this._dateStarted;
            }
            set
            {
                if ((this._dateStarted != value))
                {
                    this.SendPropertyChanging();
                    this._dateStarted = value;
                    this.SendPropertyChanged("dateStarted");
                }
            }
        }
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
    [global::System.Data.Linq.Mapping.TableAttribute(Name="MonitoringTrendCharacteristics")]
	internal class MonitoringTrendCharacteristic
	{
		
		private System.Guid _id;
		
		private string _Name;
		
		private double _Value;
		
		private System.Guid _idTrend;
		
		public MonitoringTrendCharacteristic()
		{
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public System.Guid id
		{
			get
			{
				return this._id;
			}
			set
			{
				if ((this._id != value))
				{
					this._id = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="nvarchar(260) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				if ((this._Name != value))
				{
					this._Name = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Value", DbType="Float NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public double Value
		{
			get
			{
				return this._Value;
			}
			set
			{
				if ((this._Value != value))
				{
					this._Value = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_idTrend", DbType="UniqueIdentifier NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public System.Guid idTrend
		{
			get
			{
				return this._idTrend;
			}
			set
			{
				if ((this._idTrend != value))
				{
					this._idTrend = value;
				}
			}
		}
		
	}
}
#pragma warning restore 1591
