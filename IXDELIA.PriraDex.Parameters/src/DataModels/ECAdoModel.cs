/*
 * Plain data holder for one entry addressed by a Pn number plus main and sub index, carrying its
 * raw bytes, a declared byte length and a description; it has no behavior.
 */
using System;
using IXDELIA.PriraDex.Models.DataModels;

namespace IXDELIA.PriraDex.Parameters.DataModels
{
    public class ECAdoModel
    {
        //pn号
        public int PnNo { get; set; }
        //一级索引
        public int MainIndex { get; set; }
        //二级索引
        public int SubIndex { get; set; }
        //数据长度
        public Byte Length { get; set; }
        //数据内容
        public byte[] data { get; set; }
        //描述
        public string Desc { get; set; }
    }
}
