/*
 * Converts between text and QR code images with ZXing. GetQRCodeTexture encodes a string into a
 * BitMatrix and paints each module black or white into a new Unity Texture2D, then can paste an
 * icon over the centre. Recognition works the other way: it hands a texture's pixels to a
 * BarcodeReader and returns the decoded text, or null when nothing is found. The two methods share
 * no state and can be called in any order.
 */
using System.Collections.Generic;
using UnityEngine;
using ZXing;
using ZXing.QrCode;
using ZXing.QrCode.Internal;
using ZXing.Common;
using BELREDOR;
using BELREDOR.Net;
using BELREDOR.Net.Http;

namespace BELREDOR.Service
{
    public class QRService
    {
        /// <summary>
        /// Renders content as a black-and-white QR texture of the requested size (512 x 512 unless
        /// given), optionally with centerIcon drawn over the middle.
        /// </summary>
        public static Texture2D GetQRCodeTexture(string content,int width = 512,int height = 512,Texture2D centerIcon = null)
        {
            MultiFormatWriter writer = new MultiFormatWriter();
            Dictionary<EncodeHintType, object> hintsMap = new Dictionary<EncodeHintType, object>();
            hintsMap.Add(EncodeHintType.CHARACTER_SET, "UTF-8"); //设置编码格式
            hintsMap.Add(EncodeHintType.MARGIN,1); //边框
            // Level H is ZXing's highest error-correction level. It gives the most room to recover
            // modules that the centre icon paints over.
            hintsMap.Add(EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.H); // 纠错水平
            BitMatrix bitMatrix = writer.encode(content, BarcodeFormat.QR_CODE,width, height, hintsMap);
            // The texture is sized from the matrix's own Width and Height, not from the requested
            // width and height.
            int qrCodeWidht = bitMatrix.Width;
            int qrCodeHeight = bitMatrix.Height;
            //利用BitMatrix数据创建一个新纹理
            Texture2D texture = new Texture2D(qrCodeWidht,qrCodeHeight);

            for (int y = 0; y < qrCodeHeight; y++)
            {
                for (int x = 0; x < qrCodeWidht; x++)
                {
                    if (bitMatrix[x,y])
                    {
                        texture.SetPixel(x,y,Color.black);
                    }
                    else
                    {
                        texture.SetPixel(x, y, Color.white);
                    }
                }
            }

            //二维码中间添加一个icon
            if (centerIcon != null)
            {
                // 中间坐标
                int centerX = texture.width / 2;
                int centerY = texture.height / 2;
            
                // icon宽高的一半
                int iconWidth = centerIcon.width / 2;
                int iconHeight = centerIcon.height / 2;

                int tempX = 0;
                int tempY = 0;

                // Worked example: a 512 texture and a 64-wide icon give centerX 256 and iconWidth
                // 32. So columns 224 through 288 are overwritten, reading icon columns tempX + 32,
                // from 0 to 64.
                for (int x = 0; x < qrCodeWidht; x++)
                {
                    for (int y = 0; y < qrCodeHeight; y++)
                    {
                        // 把起点移到中间
                        tempX = x - centerX;
                        tempY = y - centerY;

                        // 因为x,y当前像素点处于中间坐标center，所以当中间坐标加减icon宽高的一半时候，表示处于icon区域
                        if (Mathf.Abs(tempX) <= iconWidth && Mathf.Abs(tempY) <= iconHeight)
                        {
                            // 设置为白色
                            texture.SetPixel(x,y,Color.white);
                            // 设置为icon的颜色
                            texture.SetPixel(x,y,centerIcon.GetPixel(tempX + iconWidth,tempY + iconHeight));
                        }
                    }
                }
            }
            
            // SetPixel changes only reach the GPU copy after Apply, so without this call the
            // texture would not show the drawn pixels.
            texture.Apply();
            return texture;
        }


        /// <summary>
        /// 二维码识别
        /// </summary>
        /// <param name="encoded"></param>
        /// <returns></returns>
        public static string Recognition(Texture2D encoded)
        {
            int width = encoded.width;
            int height = encoded.height;

            BarcodeReader reader = new BarcodeReader();
            Color32[] pixels = encoded.GetPixels32();

            // The pixel array is read with the texture's own width and height. A null Result means
            // no code was decoded, and the method passes that on as null.
            Result result = reader.Decode(pixels,width,height);
            if (result != null)
            {
                return result.Text;
            }
            return null;
        }
    }
}
