namespace SystemInformation
{
    public class LocalAccount
    {
        public string Sid { get; set; }
        public string Name { get; set; }
        public string ChildUuid { get; set; }

        public LocalAccount() { }
    }
}
