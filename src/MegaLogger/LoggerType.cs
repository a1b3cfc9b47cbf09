namespace MegaLogger
{
    /// <summary>	
    /// Logger type
    /// </summary>
    public enum LoggerType
    {
        /// <summary>	
        /// One file - One log
        /// </summary>
        Files=0 ,
        /// <summary>	
        /// One file for each day
        /// </summary>
        Dates= 1, 
    }

}
