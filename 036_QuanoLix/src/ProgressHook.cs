using QuanoLix;

/// <summary>
/// "aProgressHook" gerekirse her ana iş parçasında gönderilen hook'tur.
/// Her altta dönen işlem de ilgili ProgressStatus üretebilir.
/// Dönüş değeri isteği iptal etmek içindir.
/// <para>
/// true - İşlemi iptal et (istenmiyor)
/// false - Devam et
/// </para>
/// </summary>
public delegate bool ProgressHook(ProgressStatus aStatus);
