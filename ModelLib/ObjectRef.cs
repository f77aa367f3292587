namespace ModelLib
{
    /// <summary>
    /// A reference to another object of the banks, by the object's name (the element text in the bank XML).
    /// </summary>
    public class ObjectRef : ModelBase
    {
        private string _Reference;

        public string Reference
        {
            get { return _Reference; }
            set { SetField(ref _Reference, value, () => Reference); }
        }
    }
}
