/*
 * Converts a TreeListColumn for the designer, either to a display string or to an
 * InstanceDescriptor that rebuilds it through its constructor taking two strings. Every other
 * conversion is passed to ExpandableObjectConverter.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel;
using Melrovik.Client.Controls.TreeList;
using System.Reflection;
using System.Globalization;



namespace TypeConverters
{
    /// <summary>
    /// 应该实现ExpandableObjectConverter，
    /// 这样才支持有子属性的Properties
    /// </summary>
    class TreeListColumnConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(InstanceDescriptor) || destinationType == typeof(string))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is TreeListColumn)
            {
                TreeListColumn tlc = (TreeListColumn)value;
                // The display form is (Caption,Fieldname); e.g. caption Name and field name name
                // give "(Name,name)".
                return string.Format("({0},{1})", tlc.Caption, tlc.Fieldname);
            }

            if (destinationType == typeof(InstanceDescriptor) && value is TreeListColumn)
            {
                TreeListColumn tlc = (TreeListColumn)value;

                System.Type objType = typeof(TreeListColumn);
                ConstructorInfo ctor = objType.GetConstructor(new System.Type[] { typeof(string), typeof(string) });

                // The arguments are passed Fieldname first, then Caption, the reverse of the
                // display string. The value false marks the descriptor as incomplete, so the
                // designer also writes the column's other properties after constructing it.
                object[] ctorParams = new object[] { tlc.Fieldname, tlc.Caption };
                return new InstanceDescriptor(ctor, ctorParams, false);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
