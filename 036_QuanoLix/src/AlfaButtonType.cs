namespace QuanoLix
{
    /// <summary>
    /// There is no 0 member, so the default value of this type matches no button type.
    /// </summary>
    public enum AlfaButtonType
    {
        /// <summary>
        /// Normal buton.
        /// Sadece bilgiyi yukarı iletirir.
        /// </summary>
        Standard = 1,
        /// <summary>
        /// Yapılan seçim/giriş tam ise OnComplete olayı tetiklenir.
        /// </summary>
        Action = 2,
        /// <summary>
        /// Yapılan seçim/giriş tam ise OnComplete olayı tetiklenir.
        /// Tetiklenen butonun seçilmiş/girilmiş değeri taşınarak seçim/girdi olaylarına otomatik olarak bağlanır.
        /// </summary>
        DragDrop = 3,
        GROUP_GRAPHICAL_BOX = 13,
    }
}
