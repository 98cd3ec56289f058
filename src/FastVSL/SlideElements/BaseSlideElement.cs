/*
 * Base for slide element data. Every element has a string id, an order and a type. ToJson writes
 * these under "ID", "Type" and "Order" into a Hashtable that subclasses extend with their own
 * keys.
 */
using System;
using System.Collections;
using JetBrains.Annotations;

namespace FastVSL.SlideElements
{
    public abstract class BaseSlideElement
    {
        private const string _ID_PROPERTY_NAME = "ID";
        public const string TYPE_PROPERTY_NAME = "Type";

        private const string _ORDER_PROPERTY_NAME = "Order";

        protected BaseSlideElement()
        {
            // A new element gets a fresh GUID and Order -1.
            UniqueIdentifier = Guid.NewGuid().ToString();
            Order = -1;
        }

        /// <summary>
        /// This copy keeps the source's id, so the copy is the same element by id.
        /// </summary>
        protected BaseSlideElement(BaseSlideElement source)
        {
            UniqueIdentifier = source.UniqueIdentifier;
            Order = source.Order;
        }

        public string UniqueIdentifier { get; set; }

        public int Order { get; set; }

        public abstract SlideElementType Type { get; }

        [NotNull]
        public virtual Hashtable ToJson()
        {
            Hashtable result = new Hashtable();
            result.Add(_ID_PROPERTY_NAME, UniqueIdentifier);
            result.Add(TYPE_PROPERTY_NAME, Type.ToString());
            result.Add(_ORDER_PROPERTY_NAME, Order);

            return result;
        }
    }
}
