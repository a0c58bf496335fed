using System;
using System.ComponentModel;
using System.Linq;

namespace TE
{
    public class PropertySorter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        //Return the PropertyDescriptorCollection you want to show
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            //Sort the properties according to Order and then PropertyName
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);

            System.Collections.ArrayList orderedProperties = new System.Collections.ArrayList();
            foreach (PropertyDescriptor pd in pdc)
            {
                //Get the attributes one-by-one...Not sure that a cast to PropertyOrderAttribute would be guaranteed to work
                Attribute attribute = pd.Attributes[typeof(PropertyOrderAttribute)];
                if (attribute != null)
                {
                    //If the cast has failed, this would throw an exception, which seems like a good thing to me...
                    PropertyOrderAttribute poa = (PropertyOrderAttribute)attribute;
                    orderedProperties.Add(new PropertyOrderPair(pd.Name, poa.Order));
                }
                else
                {
                    orderedProperties.Add(new PropertyOrderPair(pd.Name, 0));
                }
            }

            //Perform the actual order using the value PropertyOrderPair classes
            //implementation of IComparable to do the heavy lifting
            orderedProperties.Sort();

            //Build a string list of the ordered names
            System.Collections.ArrayList propertyNames = new System.Collections.ArrayList();
            foreach (PropertyOrderPair pop in orderedProperties)
            {
                propertyNames.Add(pop.Name);
            }

            //Pass in the ordered list for the PropertyDescriptorCollection to sort by
            return pdc.Sort((string[])propertyNames.ToArray(typeof(string)));
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        //Stores the Order value
        private float _order;

        //Constructor accepts the Order value and stores it
        public PropertyOrderAttribute(float order) { this._order = order; }

        //Read only property that returns the Order value
        public float Order { get { return this._order; } }
    }
    
    //PropertyOrderPair class that provides sorting via
    //    implementation of IComparable by float and then by string
    public class PropertyOrderPair : IComparable
    {
        private float _order;
        private string _name;

        //Read only name property
        public string Name
        {
            get { return _name; }
        }

        //Constructor
        public PropertyOrderPair(string name, float order)
        {
            this._order = order;
            this._name = name;
        }

        //Implement IComparable to handle sorting of the ordinal value
        //by float and then name by string using .NET object sorting
        public int CompareTo(object obj)
        {
            float val = ((PropertyOrderPair)obj)._order;

            if (val == this._order)
            {
                string strVal = ((PropertyOrderPair)obj)._name;
                return string.Compare(this._name, strVal);
            }
            else
            {
                if (val > this._order) return -1;
                return 1;
            }
        }
    }
}
