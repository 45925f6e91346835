namespace QuanoLix
{
    /// <summary>
    /// <see cref="AlfaUtility.ReloadAssemblies"></see> methodunun tetiklenmesi durumunda geri çağırılan event. (event : aAssemblyInfoList : Reload işlemi esnasında markalanmış olan assemblylerin listesini tutar)
    /// </summary>
    public delegate void AlfaAssemblyReloadHandler(object sender, AlfaAssemblyEventArgs e);
}
