using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    public class CustomField_Data_Comparer : Standard_Data_Comparer, IEqualityComparer<CustomField>
    {
        public bool Equals(CustomField x, CustomField y)
        {
            // Support family gather similarity checks.
            if (!base.Equals(x, y))
            {
                return false;
            }

            // Verify internal data.
            if (x.SingleValue != y.SingleValue)
            {
                return false;
            }

            // Make sure same custom field type is used .
            if (x.ValueType.CustomFieldTypeId != y.ValueType.CustomFieldTypeId)
            {
                return false;
            }

            // Type ids above 99 mark plugin field types. These must also agree on a non-null
            // PluginGUID.
            if ((x.ValueType.CustomFieldTypeId > 99) || (y.ValueType.CustomFieldTypeId > 99))
            {
                // in case it is a plugin, we verify the plugin used
                if (x.ValueType.PluginGUID == null)
                {
                    return false;
                }

                if (y.ValueType.PluginGUID == null)
                {
                    return false;
                }

                if (x.ValueType.PluginGUID != y.ValueType.PluginGUID)
                {
                    // in case it is a plugin, we verify the plugin used
                    return false;
                }
            }

            // Dig in to custom values.
            var _comparerCustomValue = new CustomValue_Data_Comparer(true);
            // Set difference in both directions, so the order of values and any duplicates do not
            // affect equality.
            var _accounted = x.CustomValues
                            .Except(y.CustomValues, _comparerCustomValue);
            var _notAccounted = y.CustomValues
                            .Except(x.CustomValues, _comparerCustomValue);

            return _accounted.Count() == 0 && _notAccounted.Count() == 0;
        }

        public int GetHashCode(CustomField obj)
        {
            if (obj == null)
            {
                return 0;
            }

            int _hashCode = base.GetHashCode(obj);
            _hashCode = (_hashCode * 16777619) ^ (obj.SingleValue.GetHashCode());

            // Verify if this is a plugin:
            if (obj.ValueType.CustomFieldTypeId > 99)
            {
                _hashCode = (_hashCode * 16777619) ^ (obj.ValueType.PluginGUID.GetHashCode());
            }
            else
            {
                _hashCode = (_hashCode * 16777619) ^ (obj.ValueType.CustomFieldTypeId.GetHashCode());
            }

            // The distinct value hashes are combined without regard to order.
            var _comparerCustomValue = new CustomValue_Data_Comparer(true);
            int _valuesHash = 0;
            foreach (var _customValueHash in obj.CustomValues.Select(_customValue => _comparerCustomValue.GetHashCode(_customValue)).Distinct())
            {
                _valuesHash ^= _customValueHash;
            }
            _hashCode = (_hashCode * 16777619) ^ _valuesHash;

            return _hashCode;
        }
    }
}
