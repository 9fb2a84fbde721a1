namespace LorneTro.Utils
{
    /// <summary>
    /// 下拉值项
    /// </summary>
    public class ComboxItem
    {
        /// <summary>
        /// 文本
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="_Text"></param>
        /// <param name="_Value"></param>
        public ComboxItem(string _Text, string _Value)
        {
            // Text is the shown label and Value is the bound value.
            this.Text = _Text;
            this.Value = _Value;
        }

        /// <summary>  
        /// 绑定显示对象时，获取Display对象的Text值  
        /// </summary>  
        /// <returns></returns>  
        public override string ToString()
        {
            // Combo boxes with no display path show this text.
            return Text;
        }
    }
}
