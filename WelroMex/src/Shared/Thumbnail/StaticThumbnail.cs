namespace WelroMex.Shared.Thumbnail
{
    class StaticThumbnail : IThumbnail
    {
        /// <summary>
        /// Name is fixed at construction and cannot change afterwards.
        /// </summary>
        public StaticThumbnail(string name) { Name = name; }
        public string Name { get;  }
        
    }

   
}
