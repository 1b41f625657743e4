using System;
using System.Management;

namespace LorreTro.WMI
{
    internal sealed class DynamicManagementObject : global::System.Dynamic.DynamicObject
    {
        private readonly ManagementObject _managementObject;

        public DynamicManagementObject( ManagementObject targetManagementObject )
        {
            _managementObject = targetManagementObject;
        }

        public override bool TryGetMember( global::System.Dynamic.GetMemberBinder binder, out object result )
        {
            try
            {
                result = _managementObject.Properties[ binder.Name ].Value;
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        public override bool TryInvokeMember( global::System.Dynamic.InvokeMemberBinder binder, object[] args,
                                              out object result )
        {
            ManagementBaseObject inParams = _managementObject.GetMethodParameters( binder.Name );

            int i = 0;
            foreach ( PropertyData pd in inParams.Properties )
            {
                pd.Value = args[ i ];
                i++;
            }

            ManagementBaseObject outParam = _managementObject.InvokeMethod( binder.Name, inParams,
                                                                                    new InvokeMethodOptions
                                                                                    {
                                                                                        Timeout = TimeSpan.FromSeconds(
                                                                                            1 )
                                                                                    } );
            InvokeResult ir = new InvokeResult();
            {
                ir.WmiReturnCode = outParam.GetWmiReturnCode();
                ir.Job = outParam.ContainProperty( "Job" ) && outParam[ "Job" ] is string jobPath
                             ? new Job( _managementObject.Scope.CreateManagementObject( jobPath ) )
                             : null;
                ir.OutParameters = outParam.Properties;
                result = ir;
            }

            return true;
        }
    }
}
